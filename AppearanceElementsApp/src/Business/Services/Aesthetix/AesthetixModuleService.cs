/*
 * Builds a fixed catalogue of measurement modules and answers lookups and PDF export queries from
 * it. Each module pairs a Guid id and an enum-derived name with a localized display name, its
 * metric ids, its calibration entries and a data-grid column set. The constructor first builds the
 * shared calibration objects and two shared column groups. It then creates every module, calling
 * GetModuleColumns for each one, which joins the shared leading group, a module-specific block and
 * the shared trailing group in that order. Feature flags and localized header text are read only
 * at that moment, so the catalogue stays fixed for the life of the instance, and the lookups scan
 * it in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services.Shared;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using PdfExport;
using Jalsavo.SeltaVex.Services.FeatureFlags;
using Jalsavo.SeltaVex.Services.Localization;
using Syncfusion.Data.Extensions;
using Syncfusion.UI.Xaml.Grid;
using TextAlignment = System.Windows.TextAlignment;
using Measurement = AppearanceElementsApp.Models.Aesthetix.AesthetixCompositeResult;
using BloomTestData = AppearanceElementsApp.Models.Aesthetix.BloomData;

namespace AppearanceElementsApp.Business.Services.Aesthetix;

/// <summary>
/// All state is set in the constructor. No member changes the fields or AvailableModules
/// afterwards; the only later mutations are to collections created inside a single call.
/// </summary>
public class AesthetixModuleService : IAesthetixModuleService
{
    /// <summary>
    /// Turns LOC_ keys into header text. GetModuleColumns reads this field rather than the
    /// constructor parameter, so it has to be assigned before AvailableModules is built.
    /// </summary>
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Checked by GetModuleColumns for the Bloom, Cie and MicroPeaks flags. Each check runs once
    /// per module while the constructor runs, so the grids keep the flag state from construction
    /// time.
    /// </summary>
    private readonly IFeatureFlagService _featureFlagService;
    /// <summary>
    /// Calibration objects keyed by name, so several modules can reference one instance. The module
    /// definitions read it with the indexer, which throws KeyNotFoundException for a key that is
    /// not present.
    /// </summary>
    private readonly Dictionary<string, CalibrationProperties> _sharedCalibrations;
    /// <summary>
    /// Columns placed at the start of every module's column set: detail toggle, persistence and
    /// error icons, row selector, a hidden surface colour swatch, then index, sample, batch and
    /// comments. That is nine entries, added by AddColumns in this order.
    /// </summary>
    private readonly Columns _sharedBaseColumns;
    /// <summary>
    /// Columns appended after every module-specific block: instrument serial number, then creation
    /// date. That is two entries, so together with the leading group each module carries eleven
    /// shared columns.
    /// </summary>
    private readonly Columns _sharedTrailingColumns;

    /// <summary>
    /// Module catalogue in declaration order. The lookup methods use FirstOrDefault, so if two
    /// modules ever matched the same name or Guid, the earlier one would be returned. It is
    /// assigned only by the constructor.
    /// </summary>
    public IReadOnlyList<AesthetixModule> AvailableModules { get; }

    /// <summary>
    /// Identifier of the cell overlay image. It is kept in one constant so the entry added in
    /// GetPdfImagesFor and the one removed for the Texture module are guaranteed to match.
    /// </summary>
    private const string CellOverlayImage = "cellOverlay";

    /// <summary>
    /// Needs a running WPF application, because Application.Current.Resources is read for icons,
    /// templates and a converter; with no current Application the constructor throws
    /// NullReferenceException. Header strings are resolved here once, in whatever language the
    /// localization service gives at construction, so later language changes do not update these
    /// columns.
    /// </summary>
    public AesthetixModuleService(ILocalizationService localizationService, IFeatureFlagService featureFlagService)
    {
        // Both services are stored before the column groups and modules are built, because
        // GetModuleColumns uses _localizationService and _featureFlagService, not the parameters.
        _localizationService = localizationService;
        _featureFlagService = featureFlagService;

        // Built before AvailableModules because the module definitions below index into this
        // dictionary by key.
        _sharedCalibrations = new()
        {
            { "Gloss", new CalibrationProperties("Gloss") },
            { "Texture", new CalibrationProperties("Texture") },
            { "Gloss_Inline", new CalibrationProperties("Gloss_Inline") }
        };

        // Built before AvailableModules because GetModuleColumns enumerates this field for every
        // module; if the field were still null, the foreach in AddColumns would throw
        // NullReferenceException. Template columns take their header and cell DataTemplates from
        // application resources; the index column is numeric with numberOfDecimals: 0, no gloss
        // scaling and centred text, and the comments column wraps and trims with a character
        // ellipsis.
        _sharedBaseColumns = new()
        {
            DataGridComponentFactory.GenerateTemplateColumn(
                nameof(Measurement.IsDetailsOpen),
                (DataTemplate)Application.Current.Resources["DetailsToggleHeaderIcon"],
                (DataTemplate)Application.Current.Resources["DetailsToggleIcon"],
                30,
                false
            ),
            DataGridComponentFactory.GenerateTemplateColumn(
                nameof(Measurement.PersistenceStatus),
                (DataTemplate)Application.Current.Resources["DbPersistenceHeaderIcon"],
                (DataTemplate)Application.Current.Resources["DbPersistenceIcon"],
                30,
                false
            ),
            DataGridComponentFactory.GenerateTemplateColumn(
                nameof(Measurement.HasError),
                (DataTemplate)Application.Current.Resources["ErrorStatusHeaderIcon"],
                (DataTemplate)Application.Current.Resources["ErrorStatusIcon"],
                30,
                false
            ),
            DataGridComponentFactory.GenerateCustomCheckBoxSelectorColumn(
                nameof(Measurement.IsSelected),
                (DataTemplate)Application.Current.Resources["SelectAllHeaderTemplate"],
                (DataTemplate)Application.Current.Resources["RowSelectorCellTemplate"],
                40
            ),
            DataGridComponentFactory.GenerateTemplateColumn(
                nameof(Measurement.SurfaceRgbMean),
                (DataTemplate)Application.Current.Resources["SurfaceRgbSquareHeaderIcon"],
                (DataTemplate)Application.Current.Resources["RgbSquareIcon"],
                hideColumn: true
            ),
            DataGridComponentFactory.GenerateNumericColumn(
                localizationService.GetStringFromKey("LOC_Index_Column_Header"),
                nameof(Measurement.MeasurementIndex),
                true,
                true,
                numberOfDecimals: 0,
                useGlossScaling: false,
                alignment: TextAlignment.Center),

            DataGridComponentFactory.GenerateTextColumn(
                localizationService.GetStringFromKey("LOC_Sample_Column_Header"),
                nameof(Measurement.Sample),
                true,
                true),

            DataGridComponentFactory.GenerateTextColumn(
                localizationService.GetStringFromKey("LOC_Batch_Column_Header"),
                nameof(Measurement.Batch),
                true,
                true),
            DataGridComponentFactory.GenerateTextColumn(
                localizationService.GetStringFromKey("LOC_Comments_Column_Header"),
                nameof(Measurement.UserComments),
                true,
                true,
                TextWrapping.Wrap,
                TextTrimming.CharacterEllipsis)
        };

        // Same ordering rule as the leading group: it must exist before GetModuleColumns runs. The
        // date column uses the format "HH:mm:ss, yyyy-MM-dd", so a 24-hour time is shown before a
        // year-month-day date.
        _sharedTrailingColumns = new()
        {
            DataGridComponentFactory.GenerateTextColumn(
                localizationService.GetStringFromKey("LOC_SerialNumber_Column_Header"),
                nameof(Measurement.InstrumentSn),
                false,
                true,
                false,
                true),

            DataGridComponentFactory.GenerateDateTimeColumn(
                localizationService.GetStringFromKey("LOC_Date_Column_Header"),
                nameof(Measurement.DateCreated),
                "HH:mm:ss, yyyy-MM-dd")
        };

        // Each module is built from its Guid id, the text from GetModuleName for its enum member,
        // a localized display name, its metric ids, its calibration list and a column set.
        // BoringThickness and VisualDemo pass an empty calibration list. Each GetModuleColumns
        // call here returns its own Columns instance, and the feature flags are evaluated inside
        // those calls.
        AvailableModules =
        [
            new(
                AesthetixModuleIds.SurfaceBrilliance,
                GetModuleName(AesthetixModuleNames.SurfaceBrilliance),
                localizationService.GetStringFromKey("LOC_Surface_Brilliance_Module_Name"),
                [
                    AesthetixMetricIds.Bloom, AesthetixMetricIds.Gloss, AesthetixMetricIds.Sharpness,
                    AesthetixMetricIds.Haze, AesthetixMetricIds.ContrastHaze, AesthetixMetricIds.Waviness,
                    AesthetixMetricIds.PciWaviness, AesthetixMetricIds.Tension, AesthetixMetricIds.VisualGloss,
                    AesthetixMetricIds.VisualContrast, AesthetixMetricIds.VisualHaze, AesthetixMetricIds.Spot,
                    AesthetixMetricIds.Surface
                ],
                [
                    new CalibrationProperties("Gloss")
                ],
                GetModuleColumns(AesthetixModuleNames.SurfaceBrilliance)
            ),
            new(
                AesthetixModuleIds.EffectFinish,
                GetModuleName(AesthetixModuleNames.EffectFinish),
                localizationService.GetStringFromKey("LOC_Effect_Finish_Module_Name"),
                [
                    AesthetixMetricIds.Gloss, AesthetixMetricIds.ContrastHaze, AesthetixMetricIds.Haze,
                    AesthetixMetricIds.Waviness, AesthetixMetricIds.Sparkle, AesthetixMetricIds.Surface
                ],
                [
                    _sharedCalibrations["Gloss"]
                ],
                GetModuleColumns(AesthetixModuleNames.EffectFinish)
            ),
            new(
                AesthetixModuleIds.Texture,
                GetModuleName(AesthetixModuleNames.Texture),
                localizationService.GetStringFromKey("LOC_Texture_Module_Name"),
                [
                    AesthetixMetricIds.Gloss, AesthetixMetricIds.ContrastHaze, AesthetixMetricIds.Cell,
                    AesthetixMetricIds.Roughness, AesthetixMetricIds.Surface, AesthetixMetricIds.MicroPeaks
                ],
                [
                    _sharedCalibrations["Gloss"],
                    _sharedCalibrations["Texture"]
                ],
                GetModuleColumns(AesthetixModuleNames.Texture)
            ),
            new(
                AesthetixModuleIds.CrossCutAdhesion,
                GetModuleName(AesthetixModuleNames.CrossCutAdhesion),
                localizationService.GetStringFromKey("LOC_Cross_Cut_Adhesion_Module_Name"),
                [
                    AesthetixMetricIds.Gloss, AesthetixMetricIds.ContrastHaze, AesthetixMetricIds.CrossCut, 
                    AesthetixMetricIds.Surface
                ],
                [
                    _sharedCalibrations["Gloss"]
                ],
                GetModuleColumns(AesthetixModuleNames.CrossCutAdhesion)
            ),
            new(
                AesthetixModuleIds.LinearScratch,
                GetModuleName(AesthetixModuleNames.LinearScratch),
                localizationService.GetStringFromKey("LOC_Linear_Scratch_Module_Name"),
                [
                    AesthetixMetricIds.Gloss, AesthetixMetricIds.ContrastHaze, AesthetixMetricIds.ScratchLinear,
                    AesthetixMetricIds.Surface
                ],
                [
                    _sharedCalibrations["Gloss"]
                ],
                GetModuleColumns(AesthetixModuleNames.LinearScratch)
            ),
            new(
                AesthetixModuleIds.PolishingQuality,
                GetModuleName(AesthetixModuleNames.PolishingQuality),
                localizationService.GetStringFromKey("LOC_Polishing_Quality_Module_Name"),
                [
                    AesthetixMetricIds.Gloss, AesthetixMetricIds.Haze, AesthetixMetricIds.ContrastHaze,
                    AesthetixMetricIds.VisualHaze,
                    AesthetixMetricIds.Sharpness, AesthetixMetricIds.ScratchRadial, AesthetixMetricIds.Surface
                ],
                [
                    _sharedCalibrations["Gloss"]
                ],
                GetModuleColumns(AesthetixModuleNames.PolishingQuality)
            ),
            new(
                AesthetixModuleIds.BoringThickness,
                GetModuleName(AesthetixModuleNames.BoringThickness),
                localizationService.GetStringFromKey("LOC_ModuleName_Boring_Thickness"),
                [
                    AesthetixMetricIds.Drill
                ],
                [],
                GetModuleColumns(AesthetixModuleNames.BoringThickness)
            ),
            new(
                AesthetixModuleIds.VisualDemo,
                GetModuleName(AesthetixModuleNames.VisualDemo),
                localizationService.GetStringFromKey("LOC_Visual_Demo_Module_Name"),
                [
                    AesthetixMetricIds.Surface
                ],
                [],
                GetModuleColumns(AesthetixModuleNames.VisualDemo)
            ),
        ];
    }
    
    /// <summary>
    /// Enum lookup: moduleName.ToString() gives the member name, so AesthetixModuleNames.Texture
    /// becomes "Texture", which is compared with each module's Name. Unlike the other two lookups,
    /// this one never returns null.
    /// </summary>
    public AesthetixModule GetModule(AesthetixModuleNames moduleName)
    {
        // The ?? throw turns a null from FirstOrDefault into an ArgumentException whose message
        // names the requested enum value, so callers can rely on a non-null result.
        return AvailableModules.FirstOrDefault(m => m.Name == moduleName.ToString())
               ?? throw new ArgumentException($"Module with name {moduleName} not found.");
    }

    /// <summary>
    /// String lookup using string ==, which is ordinal and case-sensitive, so "texture" would not
    /// match "Texture". It returns null when nothing matches, leaving the caller to handle the
    /// missing case.
    /// </summary>
    public AesthetixModule? GetModuleByName(string moduleName)
    {
        return AvailableModules.FirstOrDefault(m => m.Name == moduleName);
    }

    /// <summary>
    /// Guid lookup used by both PDF helpers. It returns null for an id that is not in the
    /// catalogue; the callers turn that into an empty column list or simply ignore it.
    /// </summary>
    public AesthetixModule? GetModuleById(Guid moduleId)
    {
        return AvailableModules.FirstOrDefault(m => m.Guid == moduleId);
    }

    /// <summary>
    /// Returns the enum member name as text, so AesthetixModuleNames.LinearScratch gives
    /// "LinearScratch". The constructor passes this text when building modules, and GetModule
    /// compares against the same ToString text.
    /// </summary>
    public string GetModuleName(AesthetixModuleNames moduleName) => moduleName.ToString();

    /// <summary>
    /// Appends each column of source to target in enumeration order. The existing column objects
    /// are passed to Add, so the shared groups are handed to every module's collection instead of
    /// being rebuilt per module.
    /// </summary>
    private void AddColumns(Columns target, Columns source)
    {
        foreach (var column in source)
        {
            target.Add(column);
        }
    }

    /// <summary>
    /// Builds one module's grid columns in three stages: the nine shared leading columns, the block
    /// chosen by the switch, and the two shared trailing columns. Flag checks and localized headers
    /// inside the switch are evaluated on each call. The constructor is the only caller, once per
    /// module.
    /// </summary>
    private Columns GetModuleColumns(AesthetixModuleNames moduleName)
    {
        // A new collection on each call, so modules do not share the Columns container even where
        // they share the column objects inside it.
        var columns = new Columns();
        // The shared leading columns go first, so the status icons, selector and identifying text
        // come before every module-specific block.
        AddColumns(columns, _sharedBaseColumns);
        // Each case appends its columns in the order they should appear. A value with no case
        // reaches the default branch and throws ArgumentOutOfRangeException carrying that value,
        // for example an integer cast to AesthetixModuleNames that matches none of the listed
        // members.
        switch (moduleName)
        {
            // SurfaceBrilliance block: 13 fixed numeric metric columns, up to 8 Bloom columns, 2
            // visual-haze columns, up to 2 CIE columns and 3 surface colour channels. With Bloom
            // and Cie both off, that is 13+2+3 = 18, so 9+18+2 = 29 columns in total; with both
            // on, 18+8+2 = 28, so 39 in total.
            case AesthetixModuleNames.SurfaceBrilliance:
                // The mapping names in this and the following calls are string literals. They must
                // match the row object's property names exactly, because nothing checks them at
                // compile time, unlike the nameof paths used elsewhere.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_60_GU_Header"), "GlossValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_60_VGU_Header"), "VisualGlossValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Visual_Contrast_Header"), "VisualContrastValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sharpness_Header"), "SharpnessValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Waviness_Header"), "Waviness", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_PciWaviness_Header"), "PciWaviness", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Tension_Header"), "Tension", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_LogHaze_Header"), "LogHazeValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_LogHaze_C_Header"), "LogHazeCValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Contrast_Haze_Header"), "ContrastHazeValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_DOI_Header"), "McDoi", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Riq_Header"), "Riq", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_RSpec_Header"), "RSpec", true, true, false));
                // Bloom columns are added only when the Bloom flag is on during construction. With
                // it off, the grid contains no bloom columns at all, rather than hidden ones.
                if (_featureFlagService.IsEnabled("Bloom"))
                {
                    // The nested path BloomData.BloomR is built from nameof, so the grid reads
                    // through each row's BloomData object. Renaming either property changes the
                    // path at compile time instead of silently breaking the binding.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Bloom_R_Header"), $"{nameof(Measurement.BloomData)}.{nameof(BloomTestData.BloomR)}", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Bloom_G_Header"), $"{nameof(Measurement.BloomData)}.{nameof(BloomTestData.BloomG)}", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Bloom_B_Header"), $"{nameof(Measurement.BloomData)}.{nameof(BloomTestData.BloomB)}", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Bloom_RG_Ratio_Header"), $"{nameof(Measurement.BloomData)}.{nameof(BloomTestData.BloomRGRatio)}", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Bloom_RB_Ratio_Header"), $"{nameof(Measurement.BloomData)}.{nameof(BloomTestData.BloomRBRatio)}", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Bloom_R_Area_Header"), $"{nameof(Measurement.BloomData)}.{nameof(BloomTestData.BloomRArea)}", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Bloom_G_Area_Header"), $"{nameof(Measurement.BloomData)}.{nameof(BloomTestData.BloomGArea)}", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Bloom_B_Area_Header"), $"{nameof(Measurement.BloomData)}.{nameof(BloomTestData.BloomBArea)}", true, true, false));
                }
                // The two visual-haze columns follow the bloom block whether or not the flag added
                // it. Their position relative to the fixed metrics therefore depends only on the
                // Bloom flag.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Visual_Haze_Indoors_Header"), "VisualHazeIndoorsValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Visual_Haze_Outdoors_Header"), "VisualHazeOutsideValue", true, true, true));
                // The CIE Y and L pair depends on the Cie flag. SurfaceBrilliance, EffectFinish,
                // Texture, CrossCutAdhesion and LinearScratch repeat this same pair before their
                // colour channels.
                if (_featureFlagService.IsEnabled("Cie"))
                {
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_Y_Header"), "CieY", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_L_Header"), "CieL", true, true, false));
                }

                // Per-channel columns for the mean surface colour use the named overload: no
                // decimals, right alignment, and useGlossScaling: false in this module. They sit
                // after all metric columns, just before the shared trailing group.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"),
                    "SurfaceRgbMeanRed",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"),
                    "SurfaceRgbMeanGreen",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),
                    "SurfaceRgbMeanBlue",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                break;

            // EffectFinish block: 2 hidden colour swatches, 14 numeric gloss, haze, waviness and
            // sparkle columns, an optional CIE pair, then 9 colour channel columns for the surface
            // and for sparkle at 10 and 45. That gives 9+25+2 = 36 columns, or 38 with Cie on.
            case AesthetixModuleNames.EffectFinish:
                // Both sparkle swatches reuse the RgbSquareIcon cell template with their own
                // header icons and pass hideColumn: true, in the same way as the shared surface
                // swatch.
                columns.Add(DataGridComponentFactory.GenerateTemplateColumn(
                    nameof(Measurement.SparkleRgb10),
                    (DataTemplate)Application.Current.Resources["SparkleRgb10SquareHeaderIcon"],
                    (DataTemplate)Application.Current.Resources["RgbSquareIcon"],
                    hideColumn: true
                ));
                columns.Add(DataGridComponentFactory.GenerateTemplateColumn(
                    nameof(Measurement.SparkleRgb45),
                    (DataTemplate)Application.Current.Resources["SparkleRgb45SquareHeaderIcon"],
                    (DataTemplate)Application.Current.Resources["RgbSquareIcon"],
                    hideColumn: true
                ));
                // The sparkle metrics below are grouped by suffix: all the 10 columns first, then
                // all the 45 columns, each in the order density, area, visibility, brightness.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_60_GU_Header"), "GlossValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_RSpec_Header"), "RSpec", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_LogHaze_Header"), "LogHazeValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_LogHaze_C_Header"), "LogHazeCValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Waviness_Header"), "Waviness", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Graininess_Header"), "SparkleGraininess", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sparkle_Density_10_Header"), "SparkleDensity10", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sparkle_Area_10_Header"), "SparkleArea10", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sparkle_Visibility_10_Header"), "SparkleVisibility10", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sparkle_Brightness_10_Header"), "SparkleBrightness10", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sparkle_Density_45_Header"), "SparkleDensity45", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sparkle_Area_45_Header"), "SparkleArea45", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sparkle_Visibility_45_Header"), "SparkleVisibility45", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sparkle_Brightness_45_Header"), "SparkleBrightness45", true, true, true));
                if (_featureFlagService.IsEnabled("Cie"))
                {
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_Y_Header"), "CieY", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_L_Header"), "CieL", true, true, false));
                }

                // Every colour channel column in this case passes useGlossScaling: true with no
                // decimals and right alignment.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"),
                    "SurfaceRgbMeanRed",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"),
                    "SurfaceRgbMeanGreen",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),
                    "SurfaceRgbMeanBlue",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                // The sparkle colour channels follow the surface channels: the 10 suffix first,
                // then the 45 suffix, each split into red, green and blue to match the swatch
                // order above.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Sparkle_Color_10_Red_Header"),
                    "SparkleRgb10Red",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Sparkle_Color_10_Green_Header"),
                    "SparkleRgb10Green",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Sparkle_Color_10_Blue_Header"),
                    "SparkleRgb10Blue",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Sparkle_Color_45_Red_Header"),
                    "SparkleRgb45Red",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Sparkle_Color_45_Green_Header"),
                    "SparkleRgb45Green",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Sparkle_Color_45_Blue_Header"),
                    "SparkleRgb45Blue",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                break;

            // Texture block: gloss, RSpec, roughness and cell amplitude, an optional micro-peak
            // pair, cell statistics, interior texture values, watershed settings, map size, an
            // optional CIE pair, then surface colour.
            case AesthetixModuleNames.Texture:
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_60_GU_Header"), "GlossValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_RSpec_Header"), "RSpec", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Roughness_Std_Header"), "RoughnessStd", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Cell_Amplitude_Header"), "CellAmplitude", true, true, false));
                // The MicroPeaks flag gates two columns whose nested paths are built from nameof
                // and read through each row's MicroPeaksData object.
                if (_featureFlagService.IsEnabled("MicroPeaks"))
                {
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Micro_Peak_Distance_Header"), $"{nameof(Measurement.MicroPeaksData)}.{nameof(MicroPeaksData.PeakDistance)}", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Average_Peak_Amplitude_Header"), $"{nameof(Measurement.MicroPeaksData)}.{nameof(MicroPeaksData.AveragePeakAmplitude)}", true, true, false));
                }
                // CellNumber uses the named overload with numberOfDecimals: 0 and right alignment,
                // so the value shows no fraction part; this column passes useGlossScaling: true.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Cell_Number_Header"), "CellNumber", true, true, numberOfDecimals: 0, useGlossScaling: true, alignment: TextAlignment.Right));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Cell_Size_Header"), "CellSize", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Cell_Min_Header"), "CellMin", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Cell_Max_Header"), "CellMax", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Cell_Std_Header"), "CellStd", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Hill_Size_Header"), "HillSize", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Fill_Factor_Header"), "FillFactor", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Interior_R_Header"), "TextureR", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Interior_RC_Header"), "TextureRc", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Interior_RV_Header"), "TextureRv", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Interior_RH_Header"), "TextureRh", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Watershed_Morphology_Header"), "WatershedMorphology", true, true, true));
                // This is the only column built with an explicit Binding. The displayed value goes
                // through the DoubleMultiplierConverter resource with ConverterParameter 100,
                // while the mapping name stays WatershedSelectionPercent. Because the resource is
                // cast to IValueConverter, a resource of another type throws InvalidCastException
                // here, during construction.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Watershed_Selection_Percent_Header"), "WatershedSelectionPercent", new Binding("WatershedSelectionPercent")
                            { ConverterParameter = 100, Converter = (IValueConverter)Application.Current.Resources["DoubleMultiplierConverter"] }, true,
                    true,
                    true
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Watershed_Threshold_Header"), "WatershedThreshold", true, true, true));
                // MapSize is generated as a text column rather than a numeric one.
                columns.Add(DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_MapSize_Header"), "MapSize", false, true));
                if (_featureFlagService.IsEnabled("Cie"))
                {
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_Y_Header"), "CieY", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_L_Header"), "CieL", true, true, false));
                }

                // The Texture colour channels pass useGlossScaling: false, like those in
                // SurfaceBrilliance.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"),
                    "SurfaceRgbMeanRed",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"),
                    "SurfaceRgbMeanGreen",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),
                    "SurfaceRgbMeanBlue",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                break;

            // CrossCutAdhesion block: gloss, RSpec, cross-cut percentage, two class columns, an
            // optional CIE pair, then surface colour with useGlossScaling: true. That gives 9+8+2
            // = 19 columns, or 21 with Cie on.
            case AesthetixModuleNames.CrossCutAdhesion:
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_60_GU_Header"), "GlossValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_RSpec_Header"), "RSpec", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Cross_Cut_Percent_Header"), "CrossCutPercent", true, true, false));
                // The ASTM and ISO class results are generated as text columns, not numeric ones.
                columns.Add(DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_Cross_Cut_Class_ASTM_Header"), "CrossCutClassAstm", false, true));
                columns.Add(DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_Cross_Cut_Class_ISO_Header"), "CrossCutClassIso", false, true));
                if (_featureFlagService.IsEnabled("Cie"))
                {
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_Y_Header"), "CieY", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_L_Header"), "CieL", true, true, false));
                }

                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"),
                    "SurfaceRgbMeanRed",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"),
                    "SurfaceRgbMeanGreen",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),
                    "SurfaceRgbMeanBlue",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                break;

            // LinearScratch block: gloss and RSpec, the scratch inputs (minimum length and
            // sensitivity), then length, area, count and visibility, each as a combined column
            // followed by V and H columns.
            case AesthetixModuleNames.LinearScratch:
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_60_GU_Header"), "GlossValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_RSpec_Header"), "RSpec", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Min_Length_Header"), "ScratchSelection", true, true, true));
                // ScratchSensitivity is built with GenerateComboBoxColumn. PolishingQuality
                // creates the same kind of column for the same property.
                columns.Add(DataGridComponentFactory.GenerateComboBoxColumn(_localizationService.GetStringFromKey("LOC_Scratch_Sensitivity_Header"), "ScratchSensitivity", false, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Length_Header"), "ScratchMeanLength", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Length_V_Header"), "ScratchMeanLengthV", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Length_H_Header"), "ScratchMeanLengthH", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Area_Header"), "ScratchAreaVAndH", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Area_V_Header"), "ScratchAreaV", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Area_H_Header"), "ScratchAreaH", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Count_Header"), "ScratchCountVAndH", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Count_V_Header"), "ScratchCountV", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Count_H_Header"), "ScratchCountH", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Visibility_Header"), "ScratchVisibilityVAndH", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Visibility_V_Header"), "ScratchVisibilityV", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Visibility_H_Header"), "ScratchVisibilityH", true, true, true));
                if (_featureFlagService.IsEnabled("Cie"))
                {
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_Y_Header"), "CieY", true, true, false));
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_CIE_L_Header"), "CieL", true, true, false));
                }

                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"),
                    "SurfaceRgbMeanRed",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"),
                    "SurfaceRgbMeanGreen",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),
                    "SurfaceRgbMeanBlue",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                break;

            // PolishingQuality block: gloss, sharpness, haze and DOI metrics, outdoor visual haze,
            // scratch inputs plus spot radius, the same twelve scratch result columns as
            // LinearScratch, and surface colour. This case contains no Cie check, so that flag
            // does not change this module's columns.
            case AesthetixModuleNames.PolishingQuality:
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_60_GU_Header"), "GlossValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Sharpness_Header"), "SharpnessValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_LogHaze_Header"), "LogHazeValue", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_LogHaze_C_Header"), "LogHazeCValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Contrast_Haze_Header"), "ContrastHazeValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_DOI_Header"), "McDoi", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_RSpec_Header"), "RSpec", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Visual_Haze_Outdoors_Header"), "VisualHazeOutsideValue", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Min_Length_Header"), "ScratchSelection", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateComboBoxColumn(_localizationService.GetStringFromKey("LOC_Scratch_Sensitivity_Header"), "ScratchSensitivity", false, true, true));
                // SpotRadius sits between the scratch inputs and the scratch results.
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Spot_Mask_Radius_Header"), "SpotRadius", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Length_Header"), "ScratchMeanLength", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Length_V_Header"), "ScratchMeanLengthV", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Length_H_Header"), "ScratchMeanLengthH", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Area_Header"), "ScratchAreaVAndH", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Area_V_Header"), "ScratchAreaV", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Area_H_Header"), "ScratchAreaH", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Count_Header"), "ScratchCountVAndH", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Count_V_Header"), "ScratchCountV", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Count_H_Header"), "ScratchCountH", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Visibility_Header"), "ScratchVisibilityVAndH", true, true, false));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Visibility_V_Header"), "ScratchVisibilityV", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Scratch_Visibility_H_Header"), "ScratchVisibilityH", true, true, true));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"),
                    "SurfaceRgbMeanRed",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"),
                    "SurfaceRgbMeanGreen",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),
                    "SurfaceRgbMeanBlue",
                    true,
                    true,
                    numberOfDecimals: 0,
                    useGlossScaling: true,
                    alignment: TextAlignment.Right
                ));
                break;

            // BoringThickness block: seven columns read through the nested DrillData object, each
            // with two decimals, no gloss scaling and right alignment. They are total depth, drill
            // angle and layer depths 1 to 5, giving 9+7+2 = 18 columns.
            case AesthetixModuleNames.BoringThickness:
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Header_Total_Depth"),
                    $"{nameof(Measurement.DrillData)}.{nameof(DrillData.TotalDepth)}",
                    true,
                    true,
                    numberOfDecimals: 2,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Header_Drill_Angle"),
                    $"{nameof(Measurement.DrillData)}.{nameof(DrillData.DrillAngle)}",
                    true,
                    true,
                    numberOfDecimals: 2,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Header_Layer_1_Depth"),
                    $"{nameof(Measurement.DrillData)}.{nameof(DrillData.Layer1Depth)}",
                    true,
                    true,
                    numberOfDecimals: 2,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Header_Layer_2_Depth"),
                    $"{nameof(Measurement.DrillData)}.{nameof(DrillData.Layer2Depth)}",
                    true,
                    true,
                    numberOfDecimals: 2,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Header_Layer_3_Depth"),
                    $"{nameof(Measurement.DrillData)}.{nameof(DrillData.Layer3Depth)}",
                    true,
                    true,
                    numberOfDecimals: 2,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Header_Layer_4_Depth"),
                    $"{nameof(Measurement.DrillData)}.{nameof(DrillData.Layer4Depth)}",
                    true,
                    true,
                    numberOfDecimals: 2,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                columns.Add(DataGridComponentFactory.GenerateNumericColumn(
                    _localizationService.GetStringFromKey("LOC_Header_Layer_5_Depth"),
                    $"{nameof(Measurement.DrillData)}.{nameof(DrillData.Layer5Depth)}",
                    true,
                    true,
                    numberOfDecimals: 2,
                    useGlossScaling: false,
                    alignment: TextAlignment.Right
                ));
                break;

            // Unknown and VisualDemo add nothing, so their set is just the 11 shared columns.
            // Unknown is handled here without throwing, even though no catalogue entry is built
            // for it.
            case AesthetixModuleNames.Unknown:
            case AesthetixModuleNames.VisualDemo:
                break;
            // Reached only for a value that no case above names.
            default:
                throw new ArgumentOutOfRangeException(nameof(moduleName), moduleName, null);
        }

        // The trailing shared columns go last, so serial number and date follow every
        // module-specific block.
        AddColumns(columns, _sharedTrailingColumns);
        return columns;
    }


    /// <summary>
    /// PDF column list for a module id. An id not found by GetModuleById gives an empty list
    /// instead of an exception; otherwise the module's AvailableColumns are handed to
    /// PdfColumnFactory.BuildAesthetixColumns.
    /// </summary>
    public List<PdfData> GetPdfColumnsFor(Guid moduleId)
    {
        var module = GetModuleById(moduleId);
        // The collection expression creates a new, empty List<PdfData> on each miss.
        return module is null
            ? []
            : PdfColumnFactory.BuildAesthetixColumns(module.AvailableColumns);
    }

    /// <summary>
    /// Image descriptors for a PDF export. moduleId is only compared with the Texture id, so every
    /// other id, including one not in the catalogue, receives the full list.
    /// </summary>
    public List<PdfImage> GetPdfImagesFor(Guid moduleId)
    {
        // Fifteen entries, each with an identifier and a caption. Overlay entries take a third
        // argument naming another identifier: bloomOverlayRImage names bloomImage, and the cell
        // overlay names surfaceImage. A new list is built on every call, so the removal below and
        // any changes by callers never affect other calls.
        var pdfImages = new List<PdfImage>()
        {
            new("sampleImage", "Sample"),
            new("spotImage", "Spot"),
            new("surfaceImage", "Surface"),
            new("wavinessImage", "Waviness"),
            new("scratchOverlay", "Scratch", "scratchImage"),
            new("crossCutImage", "Cross Cut"),
            new("crossCutFoundOverlay", "Cross Cut (detected)", "crossCutImage"),
            new("sparkleAlbedoImage", "Sparkle"),
            new(CellOverlayImage, "Cell", "surfaceImage"),
            new("bloomImage", "Bloom"),
            new("bloomOverlayRImage", "Bloom R", "bloomImage"),
            new("bloomOverlayGImage", "Bloom G", "bloomImage"),
            new("bloomOverlayBImage", "Bloom B", "bloomImage"),
            new("drillImage", "Drill"),
            new("drillOverlayImage", "Drill (detected)", "drillImage")
        };

        // Texture drops the cell overlay, leaving 14 entries. RemoveAll matches on Identifier
        // against the same constant used when the entry was added, so the two cannot drift apart.
        if (moduleId == AesthetixModuleIds.Texture)
        {
            pdfImages.RemoveAll(image => image.Identifier == CellOverlayImage);
        }
        
        return pdfImages;
    }
}
