/*
 * Looks up Tams measurement modules by enum value, string name or Guid, in the same way as the
 * Aesthetix module service. It supplies each module's PDF columns and images and returns a pair of
 * extra Syncfusion grid column sets.
 */
using System.Collections.Generic;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using Microsoft.Extensions.DependencyInjection;
using PdfExport;
using Syncfusion.UI.Xaml.Grid;

namespace AppearanceElementsApp.Business.Services.Tams;

public interface ITamsModuleService
{
    /// <summary>Available measurement modules.</summary>
    IReadOnlyList<TamsModule> AvailableModules { get; }

    TamsModule GetModule(TamsModuleNames moduleName);

    TamsModule GetModuleByName(string moduleName);

    TamsModule GetModuleById(Guid moduleId);

    string GetModuleName(TamsModuleNames moduleName);
    
    List<PdfData> GetPdfColumnsFor(Guid moduleId);

    List<PdfImage> GetPdfImagesFor(Guid moduleId);

    (Columns, Columns) GetExtraColumns();
}
