/*
 * Looks up Aesthetix measurement modules from the available list by enum value, string name or
 * Guid. It also turns an enum value into a name string and supplies each module's PDF report
 * columns and images, keyed by module Guid.
 */
using System.Collections.Generic;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using Microsoft.Extensions.DependencyInjection;
using PdfExport;

namespace AppearanceElementsApp.Business.Services.Aesthetix;

public interface IAesthetixModuleService
{
    /// <summary>Available measurement modules.</summary>
    IReadOnlyList<AesthetixModule> AvailableModules { get; }

    AesthetixModule GetModule(AesthetixModuleNames moduleName);

    AesthetixModule GetModuleByName(string moduleName);

    AesthetixModule GetModuleById(Guid moduleId);

    string GetModuleName(AesthetixModuleNames moduleName);
    
    List<PdfData> GetPdfColumnsFor(Guid moduleId);

    List<PdfImage> GetPdfImagesFor(Guid moduleId);
}
