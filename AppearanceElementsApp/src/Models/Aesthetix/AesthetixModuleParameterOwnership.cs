using System;
using System.Collections.Generic;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Defines which independent firmware parameter groups preset loading replaces for each
/// artifact module. Unlisted Aesthetix modules use metrics, ROI, camera, and calibration
/// parameters only and do not clear independent groups.
/// </summary>
internal static class AesthetixModuleParameterOwnership
{
    /// <summary>
    /// Gets the independent parameter groups owned by the given Aesthetix artifact module.
    /// </summary>
    /// <remarks>
    /// Some legacy Aesthetix components intentionally share the Polishing Quality runtime
    /// parameters. The scratch grouping is a data-access fallback only; each component
    /// validates its preset against its own implementation and documentation.
    /// </remarks>
    public static AesthetixParameterGroups For(Guid moduleId)
        => Owners.TryGetValue(moduleId, out var owner) ? owner : AesthetixParameterGroups.None;

    /// <summary>
    /// Duplicate keys would not throw here: the indexer initializer keeps the last value. Linear
    /// Scratch and Polishing Quality both map to the Scratch group, so a preset for either replaces
    /// the same group. Modules not listed get None from For.
    /// </summary>
    private static readonly Dictionary<Guid, AesthetixParameterGroups> Owners = new()
    {
        [AesthetixModuleIds.Texture] = AesthetixParameterGroups.Texture,
        [AesthetixModuleIds.LinearScratch] = AesthetixParameterGroups.Scratch,
        [AesthetixModuleIds.PolishingQuality] = AesthetixParameterGroups.Scratch,
        [AesthetixModuleIds.CrossCutAdhesion] = AesthetixParameterGroups.CrossCut,
        [AesthetixModuleIds.BoringThickness] = AesthetixParameterGroups.Drill,
    };
}
