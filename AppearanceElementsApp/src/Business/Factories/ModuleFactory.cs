/*
 * Builds the fixed catalogue of measurement modules, and for each module the Syncfusion grid
 * columns and PDF export fields that show its results. AvailableModules is filled once, on first
 * use of the class, with seven Module objects. Their names come from ModuleNames.ToString() and
 * their columns from GetModuleColumns, and the three lookup methods search that same list by enum
 * name, raw string or Guid, returning null when nothing matches. GetModuleColumns puts each
 * module's own columns between the same eight leading and two trailing columns. GetPdfColumnsFor
 * never reads the list: it compares the Guid with each ModuleIds value in turn and returns an
 * empty list for any other Guid, the visual demo's included. The initializer reads
 * Application.Current.Resources, so a WPF Application must exist before anything touches this
 * class.
 */
using System.Collections.Frozen;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using AppearanceElementsApp.Core.Business.Services.Localization;
using Jalsavo.SeltaVex.Services.Localization;
using AppearanceElementsApp.Models;
using PdfExport;
using Jalsavo.SeltaVex.Services.Ioc;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using Measurement = AppearanceElementsApp.Models.Aesthetix.AesthetixCompositeResult;

namespace AppearanceElementsApp.Business.Factories
{
    /// <summary>
    /// Factory class to create instances of <see cref="Module"/>.
    /// </summary>
    public static class ModuleFactory
    {
        /// <summary>
        /// Resolved once, when the type initializer runs, and kept for the life of the process.
        /// Static field initializers run in textual order, and AvailableModules, declared below,
        /// calls GetStringFromKey on this field for every module's display name; if this
        /// declaration moved below it, the field would still be null at that point and the
        /// initializer would fail. Module display names are read once here, but GetPdfColumnsFor
        /// asks this service again on every call.
        /// </summary>
        private static readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();


        /// <summary>
        /// Contains a list of available Modules for the application.
        /// </summary>
        public static readonly List<Module> AvailableModules = new()
        {
            new Module(
                ModuleIds.SurfaceBrilliance,
                GetModuleName(ModuleNames.SurfaceBrilliance),
                _localizationService.GetStringFromKey("LOC_Surface_Brilliance_Module_Name"),
                new ObservableCollection<MetricIds>()
                {
                    MetricIds.Gloss, MetricIds.Sharpness, MetricIds.Haze, MetricIds.ContrastHaze, MetricIds.Waviness,
                    MetricIds.PciWaviness, MetricIds.Tension, MetricIds.VisualGloss, MetricIds.VisualContrast,
                    MetricIds.VisualHaze, MetricIds.Spot, MetricIds.Surface
                },
                GetModuleColumns(ModuleNames.SurfaceBrilliance)
            ),
            new Module(
                ModuleIds.EffectFinish,
                GetModuleName(ModuleNames.EffectFinish),
                _localizationService.GetStringFromKey("LOC_Effect_Finish_Module_Name"),
                new ObservableCollection<MetricIds>()
                {
                    MetricIds.Gloss, MetricIds.Waviness, MetricIds.Sparkle, MetricIds.Surface
                },
                GetModuleColumns(ModuleNames.EffectFinish)
            ),
            new Module(
                ModuleIds.Texture,
                GetModuleName(ModuleNames.Texture),
                _localizationService.GetStringFromKey("LOC_Texture_Module_Name"),
                new ObservableCollection<MetricIds>()
                {
                    MetricIds.Gloss, MetricIds.Cell, MetricIds.Roughness, MetricIds.Surface
                },
                GetModuleColumns(ModuleNames.Texture)
            ),
            new Module(
                ModuleIds.CrossCutAdhesion,
                GetModuleName(ModuleNames.CrossCutAdhesion),
                _localizationService.GetStringFromKey("LOC_Cross_Cut_Adhesion_Module_Name"),
                new ObservableCollection<MetricIds>()
                {
                    MetricIds.Gloss, MetricIds.CrossCut, MetricIds.Surface
                },
                GetModuleColumns(ModuleNames.CrossCutAdhesion)
            ),
            new Module(
                ModuleIds.LinearScratch,
                GetModuleName(ModuleNames.LinearScratch),
                _localizationService.GetStringFromKey("LOC_Linear_Scratch_Module_Name"),
                new ObservableCollection<MetricIds>()
                {
                    MetricIds.Gloss, MetricIds.ScratchLinear, MetricIds.Surface
                },
                GetModuleColumns(ModuleNames.LinearScratch)
            ),
            new Module(
                ModuleIds.PolishingQuality,
                GetModuleName(ModuleNames.PolishingQuality),
                _localizationService.GetStringFromKey("LOC_Polishing_Quality_Module_Name"),
                new ObservableCollection<MetricIds>()
                {
                    MetricIds.Gloss, MetricIds.Haze, MetricIds.ContrastHaze, MetricIds.VisualHaze, MetricIds.Sharpness,
                    MetricIds.ScratchRadial, MetricIds.Surface
                },
                GetModuleColumns(ModuleNames.PolishingQuality)
            ),
            new Module(
                ModuleIds.VisualDemo,
                GetModuleName(ModuleNames.VisualDemo),
                _localizationService.GetStringFromKey("LOC_Visual_Demo_Module_Name"),
                new ObservableCollection<MetricIds>()
                {
                    MetricIds.Surface
                },
                GetModuleColumns(ModuleNames.VisualDemo)
            )
        };

        /// <summary>
        /// Retrieves the <see cref="Module"/> for the given <see cref="ModuleNames"/> id.
        /// </summary>
        /// <param name="moduleName">Name of the Module to be retrieved.</param>
        /// <returns>The found <see cref="Module"/> or null if not found.</returns>
        public static Module? GetModule(ModuleNames moduleName) =>
            AvailableModules.Find(m => m.Name == moduleName.ToString());

        /// <summary>
        /// Retrieves the <see cref="Module"/> for the given module name.
        /// </summary>
        /// <param name="moduleName">Name of the Module to be retrieved.</param>
        /// <returns>The found <see cref="Module"/> or null if not found.</returns>
        public static Module? GetModuleByName(string moduleName) =>
            AvailableModules.Find(m => m.Name == moduleName);

        /// <summary>
        /// Retrieves the <see cref="Module"/> for the given module guid.
        /// </summary>
        /// <param name="moduleId">Guid of the Module to be retrieved.</param>
        /// <returns>The found <see cref="Module"/> or null if not found.</returns>
        public static Module? GetModuleById(Guid moduleId) =>
            AvailableModules.Find(m => m.Guid == moduleId);


        /// <summary>
        /// Returns the module's name for the given moduleName.
        /// </summary>
        /// <param name="moduleName">The module name to return</param>
        /// <returns>Returns the module's name.</returns>
        public static string GetModuleName(ModuleNames moduleName) => moduleName.ToString();

        /// <summary>
        /// Returns the column configurations that should be displayed in the Grid control.
        /// </summary>
        /// <param name="moduleName">The <see cref="Module"/> name which to generate columns for.</param>
        /// <returns>A list of column configurations.</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private static Columns GetModuleColumns(ModuleNames moduleName)
        {
            // Columns is the Syncfusion grid's column collection, and columns show up in the order
            // they are added, so the sequence below is the default left-to-right layout. Every
            // mapping name is written as nameof(Measurement.X), which yields just the property
            // name (nameof(Measurement.IsSelected) is "IsSelected"), so the compiler checks each
            // name against AesthetixCompositeResult and renames carry through.
            var columns = new Columns();
            // Resolved again on each call rather than taken from the static field. The initializer
            // calls this method seven times, once per module. Every header text below is read then
            // and is not refreshed later by this code.
            var localizationService = Ioc.Resolve<ILocalizationService>();

            // Create the custom "click me" column
            columns.Add(DataGridComponentFactory.GenerateTemplateColumn(
                nameof(Measurement.IsDetailsOpen),
                (DataTemplate)Application.Current.Resources["DetailsToggleHeaderIcon"],
                (DataTemplate)Application.Current.Resources["DetailsToggleIcon"],
                30,
                false));

            // Create the custom database persistence status column
            columns.Add(DataGridComponentFactory.GenerateTemplateColumn(
                nameof(Measurement.PersistenceStatus),
                (DataTemplate)Application.Current.Resources["DbPersistenceHeaderIcon"],
                (DataTemplate)Application.Current.Resources["DbPersistenceIcon"],
                30,
                false));

            // Add a checkbox selector column (to display a checkbox in each row)
            columns.Add(DataGridComponentFactory.GenerateCheckBoxSelectorColumn(
                nameof(Measurement.IsSelected),
                30));
            
            // A hidden template column for SurfaceRgbMean that draws the shared RgbSquareIcon cell
            // template under its own header icon. The effect-finish case uses the same cell
            // template for its two sparkle colours, so editing RgbSquareIcon changes all three
            // columns. This column is added for every module, VisualDemo included.
            columns.Add(DataGridComponentFactory.GenerateTemplateColumn(
                nameof(Measurement.SurfaceRgbMean),
                (DataTemplate)Application.Current.Resources["SurfaceRgbSquareHeaderIcon"],
                (DataTemplate)Application.Current.Resources["RgbSquareIcon"],
                hideColumn: true));

            // Index is the only column in this method given TextAlignment.Center; the colour
            // channel columns further down are the others that set an alignment, and they use
            // Right. The positional 0 and false come before the alignment here, in the same slots
            // the channel columns fill.
            columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Index_Column_Header"), nameof(Measurement.MeasurementIndex),
                allowEditing: true, allowFiltering: true, 0, false, TextAlignment.Center));

            // Sample and batch are free-text columns that the user may edit and filter. Unlike the
            // comments column, they pass no wrapping or trimming settings, so their text stays on
            // one line.
            columns.Add(DataGridComponentFactory.GenerateTextColumn(localizationService.GetStringFromKey("LOC_Sample_Column_Header"), nameof(Measurement.Sample),
                allowEditing: true, allowFiltering: true));

            // Batch follows Sample directly, so in every module's default layout the two
            // identifying text fields sit side by side before the comments.
            columns.Add(DataGridComponentFactory.GenerateTextColumn(localizationService.GetStringFromKey("LOC_Batch_Column_Header"), nameof(Measurement.Batch),
                allowEditing: true, allowFiltering: true));

            // Comments is the only column given TextWrapping.Wrap and
            // TextTrimming.CharacterEllipsis. Long user text wraps inside the cell, and whatever
            // still does not fit ends in an ellipsis instead of being clipped mid-character.
            columns.Add(DataGridComponentFactory.GenerateTextColumn(localizationService.GetStringFromKey("LOC_Comments_Column_Header"), nameof(Measurement.UserComments),
                allowEditing: true, allowFiltering: true, TextWrapping.Wrap, TextTrimming.CharacterEllipsis));


            // Adds the columns for one module. In each case, hideColumn: false marks the default
            // visible set, while hideColumn: true columns are still created and start hidden.
            // Example: SurfaceBrilliance adds 16 columns, so its grid has 8 leading, 16 module and
            // 2 trailing columns, 26 in all. VisualDemo adds none and gets 10.
            switch (moduleName)
            {
                // Of the named-visibility columns, gloss, sharpness, waviness, log haze, contrast
                // haze and DOI start visible. Visual gloss, visual contrast, PCI waviness,
                // tension, log haze C and both visual-haze values start hidden.
                case ModuleNames.SurfaceBrilliance:
                    // Every case except VisualDemo adds a GlossValue column under this same
                    // LOC_60_GU_Header key. It is visible in each of them except the cross-cut
                    // case.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_60_GU_Header"), nameof(Measurement.GlossValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // Visual gloss and visual contrast map to their own properties, separate from
                    // GlossValue, and both start hidden. They have grid columns only in this
                    // module.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_60_VGU_Header"), nameof(Measurement.VisualGlossValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Visual_Contrast_Header"), nameof(Measurement.VisualContrastValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // Sharpness is visible here but starts hidden in the polishing-quality grid,
                    // which binds the same SharpnessValue property under the same header.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sharpness_Header"), nameof(Measurement.SharpnessValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // Waviness is visible here, while the effect-finish grid adds the same
                    // Waviness mapping hidden. So one property can have a different default
                    // visibility per module.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Waviness_Header"), nameof(Measurement.Waviness),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // PCI waviness and tension get grid columns only in this module, and both
                    // start hidden.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_PciWaviness_Header"), nameof(Measurement.PciWaviness),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Tension_Header"), nameof(Measurement.Tension),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // Log haze is visible and log haze C hidden here and in PolishingQuality
                    // alike. Contrast haze, two columns on, is visible here but hidden there.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_LogHaze_Header"), nameof(Measurement.LogHazeValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_LogHaze_C_Header"), nameof(Measurement.LogHazeCValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Contrast_Haze_Header"), nameof(Measurement.ContrastHazeValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // McDoi appears under the DOI header in both haze modules and starts visible
                    // in each.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_DOI_Header"), nameof(Measurement.McDoi),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // Both visual-haze columns start hidden. PolishingQuality adds only the
                    // outdoors one, so VisualHazeIndoorsValue has a grid column only in this
                    // module.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Visual_Haze_Indoors_Header"), nameof(Measurement.VisualHazeIndoorsValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Visual_Haze_Outdoors_Header"), nameof(Measurement.VisualHazeOutsideValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // Red, green and blue channels of the surface colour, right-aligned. This case
                    // and Texture pass 0, false in the positional slots, while EffectFinish,
                    // CrossCutAdhesion, LinearScratch and PolishingQuality pass 0, true. Copying a
                    // channel block between cases therefore copies that difference as well.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"), nameof(Measurement.SurfaceRgbMeanRed),
                        allowEditing: true, allowFiltering: true, 0, false, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"), nameof(Measurement.SurfaceRgbMeanGreen),
                        allowEditing: true, allowFiltering: true, 0, false, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"), nameof(Measurement.SurfaceRgbMeanBlue),
                        allowEditing: true, allowFiltering: true, 0, false, TextAlignment.Right));
                    break;
                // Two hidden template columns for the sparkle colours come first. Like
                // SurfaceRgbMean, they reuse RgbSquareIcon and differ only in header icon and
                // bound property.
                case ModuleNames.EffectFinish:
                    columns.Add(DataGridComponentFactory.GenerateTemplateColumn(
                        nameof(Measurement.SparkleRgb10),
                        (DataTemplate)Application.Current.Resources["SparkleRgb10SquareHeaderIcon"],
                        (DataTemplate)Application.Current.Resources["RgbSquareIcon"],
                        hideColumn: true));
                    
                    // The 45 sparkle colour column mirrors the 10 one above. Both start hidden,
                    // and their numeric red, green and blue breakdowns are added later in this
                    // case.
                    columns.Add(DataGridComponentFactory.GenerateTemplateColumn(
                        nameof(Measurement.SparkleRgb45),
                        (DataTemplate)Application.Current.Resources["SparkleRgb45SquareHeaderIcon"],
                        (DataTemplate)Application.Current.Resources["RgbSquareIcon"],
                        hideColumn: true));
                    
                    // Gloss is visible here, while waviness on the next line starts hidden, unlike
                    // in SurfaceBrilliance where both are visible.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_60_GU_Header"), nameof(Measurement.GlossValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Waviness_Header"), nameof(Measurement.Waviness), 
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // Graininess starts visible. Density, area and visibility start visible for
                    // both the 10 and the 45 set, while the two brightness columns start hidden.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Graininess_Header"), nameof(Measurement.SparkleGraininess),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Density_10_Header"), nameof(Measurement.SparkleDensity10),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Area_10_Header"), nameof(Measurement.SparkleArea10),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Visibility_10_Header"), nameof(Measurement.SparkleVisibility10),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    // The 10 set's brightness column starts hidden, and its 45 counterpart below
                    // does the same. The 10 and 45 groups list their four measurements in the same
                    // order, so their columns line up pairwise.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Brightness_10_Header"), nameof(Measurement.SparkleBrightness10),
                        allowEditing: true, allowFiltering: true, hideColumn: true));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Density_45_Header"), nameof(Measurement.SparkleDensity45),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Area_45_Header"), nameof(Measurement.SparkleArea45),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Visibility_45_Header"), nameof(Measurement.SparkleVisibility45),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Brightness_45_Header"), nameof(Measurement.SparkleBrightness45),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // The surface channels here pass 0, true, as the sparkle channels below do, so
                    // all nine channel columns in this case share the same settings.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"), nameof(Measurement.SurfaceRgbMeanRed),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"), nameof(Measurement.SurfaceRgbMeanGreen),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),nameof(Measurement.SurfaceRgbMeanBlue),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    // Sparkle colour channels for the 10 set and then the 45 set, each in red,
                    // green, blue order to match the surface channels above.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Color_10_Red_Header"),nameof(Measurement.SparkleRgb10Red),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Color_10_Green_Header"),nameof(Measurement.SparkleRgb10Green),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Color_10_Blue_Header"), nameof(Measurement.SparkleRgb10Blue),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Color_45_Red_Header"), nameof(Measurement.SparkleRgb45Red),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Color_45_Green_Header"), nameof(Measurement.SparkleRgb45Green),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sparkle_Color_45_Blue_Header"), nameof(Measurement.SparkleRgb45Blue),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));

                    break;
                // Gloss, roughness std, cell amplitude and the interior R, RV and RH start
                // visible. Cell size, min, max and std, hill size, fill factor, interior RC and
                // the three watershed settings start hidden.
                case ModuleNames.Texture:
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_60_GU_Header"), nameof(Measurement.GlossValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // RoughnessStd gets a grid column only in this module and is one of its
                    // visible results.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Roughness_Std_Header"), nameof(Measurement.RoughnessStd),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Cell_Amplitude_Header"), nameof(Measurement.CellAmplitude),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // CellNumber uses the positional 0, true, TextAlignment.Right form instead of
                    // a named hideColumn. That makes it the only right-aligned column here apart
                    // from the colour channels.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Cell_Number_Header"), nameof(Measurement.CellNumber),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Cell_Size_Header"), nameof(Measurement.CellSize),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Cell_Min_Header"), nameof(Measurement.CellMin),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Cell_Max_Header"), nameof(Measurement.CellMax),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Cell_Std_Header"), nameof(Measurement.CellStd),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Hill_Size_Header"), nameof(Measurement.HillSize),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Fill_Factor_Header"), nameof(Measurement.FillFactor),
                        allowEditing: true, allowFiltering: true, hideColumn: true));
                    
                    // Interior R, RV and RH start visible and interior RC hidden, so of the four
                    // interior values only RC needs revealing.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Interior_R_Header"), nameof(Measurement.TextureR),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Interior_RC_Header"), nameof(Measurement.TextureRc),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Interior_RV_Header"), nameof(Measurement.TextureRv),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Interior_RH_Header"), nameof(Measurement.TextureRh),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // The three watershed columns all start hidden, so a default Texture grid
                    // shows none of them.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Watershed_Morphology_Header"), nameof(Measurement.WatershedMorphology),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // Only this column passes an explicit Binding: path WatershedSelectionPercent,
                    // the DoubleMultiplierConverter resource, and ConverterParameter 100. The path
                    // is a string literal, not a nameof expression, so it must be kept in step
                    // with the mapping name by hand. The resource is cast to IValueConverter, so a
                    // resource of another type would make the cast throw while the module list is
                    // built.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Watershed_Selection_Percent_Header"), nameof(Measurement.WatershedSelectionPercent),
                        new Binding("WatershedSelectionPercent") {Converter = (IValueConverter)Application.Current.Resources["DoubleMultiplierConverter"]!, ConverterParameter = 100},
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Watershed_Threshold_Header"), nameof(Measurement.WatershedThreshold),
                        allowEditing: true, allowFiltering: true, hideColumn: true));
                    
                    // Texture passes 0, false for its channel columns, as SurfaceBrilliance does.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"), nameof(Measurement.SurfaceRgbMeanRed),
                        allowEditing: true, allowFiltering: true, 0, false, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"), nameof(Measurement.SurfaceRgbMeanGreen),
                        allowEditing: true, allowFiltering: true, 0, false, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),nameof(Measurement.SurfaceRgbMeanBlue),
                        allowEditing: true, allowFiltering: true, 0, false, TextAlignment.Right));
                    break;
                // Gloss starts hidden here, the only module that hides it, which leaves cross-cut
                // percent and the two class columns as the visible results.
                case ModuleNames.CrossCutAdhesion:
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_60_GU_Header"), nameof(Measurement.GlossValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Cross_Cut_Percent_Header"), nameof(Measurement.CrossCutPercent),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // The ASTM and ISO class columns are text columns created with allowEditing:
                    // false. Together with the two scratch-sensitivity combo boxes, they are the
                    // only module columns the user cannot edit; the cross-cut percent above stays
                    // editable.
                    columns.Add(DataGridComponentFactory.GenerateTextColumn(localizationService.GetStringFromKey("LOC_Cross_Cut_Class_ASTM_Header"), nameof(Measurement.CrossCutClassAstm),
                        allowEditing: false, allowFiltering: true));
                    
                    columns.Add(DataGridComponentFactory.GenerateTextColumn(localizationService.GetStringFromKey("LOC_Cross_Cut_Class_ISO_Header"), nameof(Measurement.CrossCutClassIso),
                        allowEditing: false, allowFiltering: true));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"), nameof(Measurement.SurfaceRgbMeanRed),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"), nameof(Measurement.SurfaceRgbMeanGreen),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),nameof(Measurement.SurfaceRgbMeanBlue),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    break;
                // Length, area, count and visibility each come as a combined value followed by V
                // and H variants. In every group of three the combined column is visible and the V
                // and H columns start hidden, and minimum length starts hidden too.
                case ModuleNames.LinearScratch:
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_60_GU_Header"), nameof(Measurement.GlossValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Min_Length_Header"), nameof(Measurement.ScratchSelection),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // A combo box column that takes isHidden and allowDragging instead of
                    // hideColumn and allowFiltering. It starts hidden and is not editable.
                    columns.Add(DataGridComponentFactory.GenerateComboBoxColumn(localizationService.GetStringFromKey("LOC_Scratch_Sensitivity_Header"), nameof(Measurement.ScratchSensitivity),
                        allowEditing: false, allowDragging: true, isHidden: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Length_Header"), nameof(Measurement.ScratchMeanLength),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Length_V_Header"), nameof(Measurement.ScratchMeanLengthV),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Length_H_Header"), nameof(Measurement.ScratchMeanLengthH),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // Area follows the same combined, V, H pattern as length, so the visible
                    // column binds ScratchAreaVAndH.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Area_Header"), nameof(Measurement.ScratchAreaVAndH),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Area_V_Header"), nameof(Measurement.ScratchAreaV),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Area_H_Header"), nameof(Measurement.ScratchAreaH),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // Count uses the combined, V, H pattern too, with ScratchCountVAndH visible.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Count_Header"), nameof(Measurement.ScratchCountVAndH),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Count_V_Header"), nameof(Measurement.ScratchCountV), 
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Count_H_Header"), nameof(Measurement.ScratchCountH),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // Visibility closes the scratch block with the same pattern; only
                    // ScratchVisibilityVAndH starts visible.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Visibility_Header"), nameof(Measurement.ScratchVisibilityVAndH),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Visibility_V_Header"), nameof(Measurement.ScratchVisibilityV),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Visibility_H_Header"), nameof(Measurement.ScratchVisibilityH), 
                        allowEditing: true, allowFiltering: true, hideColumn: true));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"), nameof(Measurement.SurfaceRgbMeanRed),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"), nameof(Measurement.SurfaceRgbMeanGreen),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),nameof(Measurement.SurfaceRgbMeanBlue),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    break;
                // Takes haze columns from SurfaceBrilliance, with sharpness and contrast haze
                // hidden here. It then repeats LinearScratch's scratch columns with the same
                // bindings, headers and visibility, and inserts a hidden spot-radius column after
                // sensitivity.
                case ModuleNames.PolishingQuality:
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_60_GU_Header"), nameof(Measurement.GlossValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    // Sharpness starts hidden here, while SurfaceBrilliance shows the same
                    // SharpnessValue column.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Sharpness_Header"), nameof(Measurement.SharpnessValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_LogHaze_Header"), nameof(Measurement.LogHazeValue),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_LogHaze_C_Header"), nameof(Measurement.LogHazeCValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Contrast_Haze_Header"), nameof(Measurement.ContrastHazeValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_DOI_Header"), nameof(Measurement.McDoi),
                        allowEditing: true, allowFiltering: true, hideColumn: false));
                    
                    // Only the outdoors visual haze is added here, and it starts hidden.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Visual_Haze_Outdoors_Header"), nameof(Measurement.VisualHazeOutsideValue),
                        allowEditing: true, allowFiltering: true, hideColumn: true));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Min_Length_Header"), nameof(Measurement.ScratchSelection),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateComboBoxColumn(localizationService.GetStringFromKey("LOC_Scratch_Sensitivity_Header"), nameof(Measurement.ScratchSensitivity),
                        allowEditing: false, allowDragging: true, isHidden: true));
                    
                    // SpotRadius gets a grid column only in this module, and it starts hidden.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Spot_Mask_Radius_Header"), nameof(Measurement.SpotRadius),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    // From here on, the scratch columns match LinearScratch line for line, so a
                    // change to one block usually needs the same change in the other to keep both
                    // grids alike.
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Length_Header"), nameof(Measurement.ScratchMeanLength),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Length_V_Header"), nameof(Measurement.ScratchMeanLengthV),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Length_H_Header"), nameof(Measurement.ScratchMeanLengthH),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Area_Header"), nameof(Measurement.ScratchAreaVAndH),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Area_V_Header"), nameof(Measurement.ScratchAreaV),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Area_H_Header"), nameof(Measurement.ScratchAreaH),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Count_Header"), nameof(Measurement.ScratchCountVAndH),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Count_V_Header"), nameof(Measurement.ScratchCountV), 
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Count_H_Header"), nameof(Measurement.ScratchCountH),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Visibility_Header"), nameof(Measurement.ScratchVisibilityVAndH),
                        allowEditing: true, allowFiltering: true, hideColumn: false));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Visibility_V_Header"), nameof(Measurement.ScratchVisibilityV),
                        allowEditing: true, allowFiltering: true, hideColumn: true));

                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Scratch_Visibility_H_Header"), nameof(Measurement.ScratchVisibilityH), 
                        allowEditing: true, allowFiltering: true, hideColumn: true));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Red_Header"), nameof(Measurement.SurfaceRgbMeanRed),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Green_Header"), nameof(Measurement.SurfaceRgbMeanGreen),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    
                    columns.Add(DataGridComponentFactory.GenerateNumericColumn(localizationService.GetStringFromKey("LOC_Surface_Color_Blue_Header"),nameof(Measurement.SurfaceRgbMeanBlue),
                        allowEditing: true, allowFiltering: true, 0, true, TextAlignment.Right));
                    break;
                // Unknown and VisualDemo add nothing, so their grid holds only the eight leading
                // and two trailing columns. The initializer never passes Unknown, and listing it
                // here keeps it out of the throwing default.
                case ModuleNames.Unknown:
                case ModuleNames.VisualDemo:
                    break;
                default:
                    // Throws for any value no case names, such as an integer cast to ModuleNames.
                    // Because this method runs inside the static initializer, such an exception
                    // would surface as a TypeInitializationException on first use of
                    // ModuleFactory.
                    throw new ArgumentOutOfRangeException(nameof(moduleName), moduleName, null);
            }

            // The trailing columns are added after every module's own columns, so the instrument
            // serial number and the date always sit at the right edge of the default layout. This
            // text column takes four positional boolean settings.
            columns.Add(DataGridComponentFactory.GenerateTextColumn(
                localizationService.GetStringFromKey("LOC_SerialNumber_Column_Header"), nameof(Measurement.InstrumentSn),
                false, true, false, true));

            // The custom pattern HH:mm:ss, yyyy-MM-dd puts 24-hour time first and then
            // year-month-day, so a value at 2:05:09 pm shows as 14:05:09, followed by the date.
            columns.Add(DataGridComponentFactory.GenerateDateTimeColumn(
                localizationService.GetStringFromKey("LOC_Date_Column_Header"), nameof(Measurement.DateCreated),
                "HH:mm:ss, yyyy-MM-dd", DateTimePattern.ShortDate));

            // A new Columns collection is built on each call and handed to that module's
            // constructor, so no two modules share one collection.
            return columns;
        }


        /// <summary>
        /// Returns the PdfData columns configurations that can be outputted to a PDF file.
        /// </summary>
        /// <param name="moduleId">The <see cref="Module"/> guid which to generate PDFData for.</param>
        /// <returns>A list of column configurations.</returns>
        public static List<PdfData> GetPdfColumnsFor(Guid moduleId)
        {
            // Each branch builds and returns a new list, so a caller may change the result without
            // affecting later calls. Every non-empty list starts with a PdfColorData entry for
            // surfaceRgbMean. The keys are camelCase string literals rather than nameof
            // expressions as in the grid, so the compiler does not check them.
            if (moduleId == ModuleIds.SurfaceBrilliance)
            {
                // The third argument carries a unit where the value has one, such as % for visual
                // contrast or WU for waviness. Gloss, visual gloss, PCI waviness and tension pass
                // only key and label. The surface colour is one colour entry here, not three
                // separate channels as in the grid.
                return new List<PdfData>()
                {
                    new PdfColorData("surfaceRgbMean", _localizationService.GetStringFromKey("LOC_Surface")),
                    new PdfData("glossValue", _localizationService.GetStringFromKey("LOC_60_GU")),
                    new PdfData("visualGlossValue", _localizationService.GetStringFromKey("LOC_60_VGU")),
                    new PdfData("visualContrastValue", _localizationService.GetStringFromKey("LOC_Visual_Contrast"), "%"),
                    new PdfData("sharpnessValue", _localizationService.GetStringFromKey("LOC_Sharpness"), "%"),
                    new PdfData("wavinessValue", _localizationService.GetStringFromKey("LOC_Waviness"), "WU"),
                    new PdfData("pciWaviness", _localizationService.GetStringFromKey("LOC_PciWaviness")),
                    new PdfData("tension", _localizationService.GetStringFromKey("LOC_Tension")),
                    new PdfData("logHazeValue", _localizationService.GetStringFromKey("LOC_LogHaze"), "logHU"),
                    new PdfData("logHazeCValue", _localizationService.GetStringFromKey("LOC_LogHaze_C"), "logHU"),
                    new PdfData("contrastHazeValue", _localizationService.GetStringFromKey("LOC_Contrast_Haze"), "HU"),
                    new PdfData("mcDoi", _localizationService.GetStringFromKey("LOC_DOI"), "%"),
                    new PdfData("visualHazeIndoorsValue", _localizationService.GetStringFromKey("LOC_Visual_Haze_Indoors"), "VHU"),
                    new PdfData("visualHazeOutsideValue", _localizationService.GetStringFromKey("LOC_Visual_Haze_Outdoors"), "VHU"),
                };
            }
            // Three colour entries come first. The four sparkle statistics then appear twice, with
            // colorDataIndex 6 and then 7, reusing the same keys and labels, so only the index
            // tells the two rows apart.
            if (moduleId == ModuleIds.EffectFinish)
            {
                return new List<PdfData>()
                {
                    new PdfColorData("surfaceRgbMean", _localizationService.GetStringFromKey("LOC_Surface")),
                    new PdfColorData("sparkleRgb10", _localizationService.GetStringFromKey("LOC_Sparkle_10")),
                    new PdfColorData("sparkleRgb45", _localizationService.GetStringFromKey("LOC_Sparkle_45")),
                    // We take the Other index due to these being the only 2 indecies in the list
                    new PdfData("glossValue", _localizationService.GetStringFromKey("LOC_60_GU")),
                    new PdfData("wavinessValue", _localizationService.GetStringFromKey("LOC_Waviness"), "WU"),
                    new PdfData("sparkleGraininess", _localizationService.GetStringFromKey("LOC_Graininess")),
                    new PdfData("sparkleDensity", _localizationService.GetStringFromKey("LOC_Density"), colorDataIndex: 6),
                    new PdfData("sparkleAreaMean", _localizationService.GetStringFromKey("LOC_Area"), colorDataIndex: 6),
                    new PdfData("sparkleVisibilityMean", _localizationService.GetStringFromKey("LOC_Visibility"), colorDataIndex: 6),
                    new PdfData("sparkleBrightnessMean", _localizationService.GetStringFromKey("LOC_Brightness"), colorDataIndex: 6),
                    new PdfData("sparkleDensity", _localizationService.GetStringFromKey("LOC_Density"), colorDataIndex: 7),
                    new PdfData("sparkleAreaMean", _localizationService.GetStringFromKey("LOC_Area"), colorDataIndex: 7),
                    new PdfData("sparkleVisibilityMean", _localizationService.GetStringFromKey("LOC_Visibility"), colorDataIndex: 7),
                    new PdfData("sparkleBrightnessMean", _localizationService.GetStringFromKey("LOC_Brightness"), colorDataIndex: 7),
                };
            }
            // Every entry after the colour and gloss carries a unit. Some keys here differ from
            // the grid's mapping names (roughnessSa against RoughnessStd, cellStdDev against
            // CellStd), so one set of names cannot be derived from the other.
            if (moduleId == ModuleIds.Texture)
            {
                return new List<PdfData>()
                {
                    new PdfColorData("surfaceRgbMean", _localizationService.GetStringFromKey("LOC_Surface")),
                    new PdfData("glossValue", _localizationService.GetStringFromKey("LOC_60_GU")),
                    new PdfData("roughnessSa", _localizationService.GetStringFromKey("LOC_Roughness_Std"), "P-µm"),
                    new PdfData("cellAmplitude", _localizationService.GetStringFromKey("LOC_Cell_Amplitude"), "P-μm"),
                    new PdfData("cellNumber", _localizationService.GetStringFromKey("LOC_Cell_Number"), "count"),
                    new PdfData("cellSize", _localizationService.GetStringFromKey("LOC_Cell_Size"), "mm²"),
                    new PdfData("cellMin", _localizationService.GetStringFromKey("LOC_Cell_Min"), "mm²"),
                    new PdfData("cellMax", _localizationService.GetStringFromKey("LOC_Cell_Max"), "mm²"),
                    new PdfData("cellStdDev", _localizationService.GetStringFromKey("LOC_Cell_Std"), "mm²"),
                    new PdfData("hillSize", _localizationService.GetStringFromKey("LOC_Hill_Size"), "mm²"),
                    new PdfData("fillFactor", _localizationService.GetStringFromKey("LOC_Fill_Factor"), "%"),
                    new PdfData("textureR", _localizationService.GetStringFromKey("LOC_Interior_R"), "arb'U"),
                    new PdfData("textureRc", _localizationService.GetStringFromKey("LOC_Interior_RC"), "arb'U"),
                    new PdfData("textureRv", _localizationService.GetStringFromKey("LOC_Interior_RV"), "arb'U"),
                    new PdfData("textureRh", _localizationService.GetStringFromKey("LOC_Interior_RH"), "arb'U"),
                    new PdfData("watershedMorphology", _localizationService.GetStringFromKey("LOC_Watershed_Morphology"), "pixels"),
                    new PdfData("watershedSelectionPercent", _localizationService.GetStringFromKey("LOC_Watershed_Selection_Percent"), "%"),
                    new PdfData("watershedThreshold", _localizationService.GetStringFromKey("LOC_Watershed_Threshold"), "arb'U"),
                };
            }
            // Five entries. The two class entries pass no unit and are shown as the text their
            // keys yield.
            if (moduleId == ModuleIds.CrossCutAdhesion)
            {
                return new List<PdfData>()
                {
                    new PdfColorData("surfaceRgbMean", _localizationService.GetStringFromKey("LOC_Surface")),
                    new PdfData("glossValue", _localizationService.GetStringFromKey("LOC_60_GU")),
                    new PdfData("crossCutPercent", _localizationService.GetStringFromKey("LOC_Cross_Cut_Percent"), "%"),
                    new PdfData("crossCutClassAstm", _localizationService.GetStringFromKey("LOC_Cross_Cut_Class_ASTM")),
                    new PdfData("crossCutClassIso", _localizationService.GetStringFromKey("LOC_Cross_Cut_Class_ISO")),
                };
            }
            // Length and area pass their index as a fourth positional argument, while count and
            // visibility name colorDataIndex. In both forms, 0, 1 and 2 go with the combined, V
            // and H labels, the same order the grid uses.
            if (moduleId == ModuleIds.LinearScratch)
            {
                return new List<PdfData>()
                {
                    new PdfColorData("surfaceRgbMean", _localizationService.GetStringFromKey("LOC_Surface")),
                    new PdfData("glossValue", _localizationService.GetStringFromKey("LOC_60_GU")),
                    new PdfData("scratchSelection", _localizationService.GetStringFromKey("LOC_Scratch_Min_Length"), "μm"),
                    new PdfData("scratchSensitivity", _localizationService.GetStringFromKey("LOC_Scratch_Sensitivity")),
                    new PdfData("spotMaskRadius", _localizationService.GetStringFromKey("LOC_Spot_Mask_Radius"), "px"),
                    new PdfData("scratchLengthMean", _localizationService.GetStringFromKey("LOC_Scratch_Length"), "μm", 0),
                    new PdfData("scratchLengthMean", _localizationService.GetStringFromKey("LOC_Scratch_Length_V"), "μm", 1),
                    new PdfData("scratchLengthMean", _localizationService.GetStringFromKey("LOC_Scratch_Length_H"), "μm", 2),
                    new PdfData("scratchArea", _localizationService.GetStringFromKey("LOC_Scratch_Area"), "μm²", 0),
                    new PdfData("scratchArea", _localizationService.GetStringFromKey("LOC_Scratch_Area_V"), "μm²", 1),
                    new PdfData("scratchArea", _localizationService.GetStringFromKey("LOC_Scratch_Area_H"), "μm²", 2),
                    new PdfData("scratchCount", _localizationService.GetStringFromKey("LOC_Scratch_Count"), colorDataIndex: 0),
                    new PdfData("scratchCount", _localizationService.GetStringFromKey("LOC_Scratch_Count_V"), colorDataIndex: 1),
                    new PdfData("scratchCount", _localizationService.GetStringFromKey("LOC_Scratch_Count_H"), colorDataIndex: 2),
                    new PdfData("scratchVisibilityMean", _localizationService.GetStringFromKey("LOC_Scratch_Visibility"), colorDataIndex: 0),
                    new PdfData("scratchVisibilityMean", _localizationService.GetStringFromKey("LOC_Scratch_Visibility_V"), colorDataIndex: 1),
                    new PdfData("scratchVisibilityMean", _localizationService.GetStringFromKey("LOC_Scratch_Visibility_H"), colorDataIndex: 2),
                };
            }
            // Starts with the same colour, gloss, min-length, sensitivity and spot-radius entries
            // as LinearScratch. It then lists the haze entries, and ends with the same twelve
            // scratch entries and 0, 1, 2 indices.
            if (moduleId == ModuleIds.PolishingQuality)
            {
                return new List<PdfData>()
                {
                    new PdfColorData("surfaceRgbMean", _localizationService.GetStringFromKey("LOC_Surface")),
                    new PdfData("glossValue", _localizationService.GetStringFromKey("LOC_60_GU")),
                    new PdfData("scratchSelection", _localizationService.GetStringFromKey("LOC_Scratch_Min_Length"), "μm"),
                    new PdfData("scratchSensitivity", _localizationService.GetStringFromKey("LOC_Scratch_Sensitivity")),
                    new PdfData("spotMaskRadius", _localizationService.GetStringFromKey("LOC_Spot_Mask_Radius"), "px"),
                    new PdfData("glossValue", _localizationService.GetStringFromKey("LOC_60_GU")),
                    new PdfData("sharpnessValue", _localizationService.GetStringFromKey("LOC_Sharpness"), "%"),
                    new PdfData("logHazeValue", _localizationService.GetStringFromKey("LOC_LogHaze"), "logHU"),
                    new PdfData("logHazeCValue", _localizationService.GetStringFromKey("LOC_LogHaze_C"), "logHU"),
                    new PdfData("contrastHazeValue", _localizationService.GetStringFromKey("LOC_Contrast_Haze"), "HU"),
                    new PdfData("mcDoi", _localizationService.GetStringFromKey("LOC_DOI"), "%"),
                    new PdfData("visualHazeOutsideValue", _localizationService.GetStringFromKey("LOC_Visual_Haze_Outdoors"), "VHU"),
                    new PdfData("scratchLengthMean", _localizationService.GetStringFromKey("LOC_Scratch_Length"), "μm", 0),
                    new PdfData("scratchLengthMean", _localizationService.GetStringFromKey("LOC_Scratch_Length_V"), "μm", 1),
                    new PdfData("scratchLengthMean", _localizationService.GetStringFromKey("LOC_Scratch_Length_H"), "μm", 2),
                    new PdfData("scratchArea", _localizationService.GetStringFromKey("LOC_Scratch_Area"), "μm²", 0),
                    new PdfData("scratchArea", _localizationService.GetStringFromKey("LOC_Scratch_Area_V"), "μm²", 1),
                    new PdfData("scratchArea", _localizationService.GetStringFromKey("LOC_Scratch_Area_H"), "μm²", 2),
                    new PdfData("scratchCount", _localizationService.GetStringFromKey("LOC_Scratch_Count"), colorDataIndex: 0),
                    new PdfData("scratchCount", _localizationService.GetStringFromKey("LOC_Scratch_Count_V"), colorDataIndex: 1),
                    new PdfData("scratchCount", _localizationService.GetStringFromKey("LOC_Scratch_Count_H"), colorDataIndex: 2),
                    new PdfData("scratchVisibilityMean", _localizationService.GetStringFromKey("LOC_Scratch_Visibility"), colorDataIndex: 0),
                    new PdfData("scratchVisibilityMean", _localizationService.GetStringFromKey("LOC_Scratch_Visibility_V"), colorDataIndex: 1),
                    new PdfData("scratchVisibilityMean", _localizationService.GetStringFromKey("LOC_Scratch_Visibility_H"), colorDataIndex: 2),
                };
            }

            // Reached for VisualDemo's Guid and for any Guid no branch matches. It is an empty
            // list rather than null, so callers can iterate the result without a null check.
            return new List<PdfData>();
        }
    }
}
