/*
 * Builds a fixed catalog of three measurement modules (high gloss, low gloss and a visual demo)
 * that callers look up by enum, name or Guid. Each module carries its own Syncfusion grid column
 * collection and a list of calibration entries. The constructor first builds two shared column
 * groups. It then builds each module through GetModuleColumns, which copies those groups around
 * the module-specific numeric columns, so both groups must exist before any module is created. The
 * PDF helpers reuse a module's columns to describe export content, and the class never changes the
 * module list after construction.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using Jalsavo.SeltaVex.Services.FeatureFlags;
using Syncfusion.Windows.Shared;
using AppearanceElementsApp.Business.Services.Shared;
using PdfExport;
using System.Reflection;
using Measurement = AppearanceElementsApp.Models.Tams.TamsCompositeResult;

namespace AppearanceElementsApp.Business.Services.Tams;

public class TamsModuleService : ITamsModuleService
{
    /// <summary>
    /// Injected localizer used for the shared column headers and the module display names; the
    /// module-specific headers in GetModuleColumns come from a separately resolved instance.
    /// </summary>
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Calibration entries keyed by name. The field initializer runs before the constructor body,
    /// so the indexer lookups there find their keys; a missing key would throw
    /// KeyNotFoundException. Both gloss modules receive this exact "Focus" object, so a change made
    /// through either module is seen by the other.
    /// </summary>
    private readonly Dictionary<string, CalibrationProperties> _sharedCalibrations = new()
    {
        { "Gloss", new CalibrationProperties("Gloss") },
        { "Focus", new CalibrationProperties("Focus") }
    };

    /// <summary>
    /// Columns placed ahead of every module's own columns: icon toggles, the selection checkbox and
    /// identifying text fields. AddColumns copies references, so these same column objects appear
    /// in every module's collection.
    /// </summary>
    private readonly Columns _sharedBaseColumns;

    /// <summary>
    /// Columns appended after every module's own columns (instrument serial and creation date),
    /// shared by reference in the same way as the base group.
    /// </summary>
    private readonly Columns _sharedTrailingColumns;

    /// <summary>
    /// Exposes the list through a read-only interface, so callers cannot add or remove modules
    /// through this property, although the module objects they receive are the live ones.
    /// </summary>
    public IReadOnlyList<TamsModule> AvailableModules { get { return _availableModules; } }
    private readonly List<TamsModule> _availableModules;

    /// <summary>
    /// Requires a running WPF Application, because the icon columns read templates from
    /// Application.Current.Resources; without one, Application.Current is null and construction
    /// throws NullReferenceException.
    /// </summary>
    public TamsModuleService(ILocalizationService localizationService, IFeatureFlagService featureFlagService)
    {
        _localizationService = localizationService;

        // Eleven columns in display order. The three 30-pixel icon columns take their header and
        // cell templates from application resources; the null-forgiving casts perform no check, so
        // an absent key gives a null template that is passed straight to the factory. Binding
        // paths come from nameof on the aliased result type, so renaming a property there updates
        // the path here. The index column starts hidden and shows zero decimals; the UCID column
        // cannot be hidden by the user.
        _sharedBaseColumns = new()
        {
            DataGridComponentFactory.GenerateTemplateColumn(nameof(Measurement.IsDetailsOpen), (DataTemplate)System.Windows.Application.Current.Resources["DetailsToggleHeaderIcon"]!, (DataTemplate)System.Windows.Application.Current.Resources["DetailsToggleIcon"]!, width: 30, allowEditing: false),
            DataGridComponentFactory.GenerateTemplateColumn(nameof(Measurement.PersistenceStatus), (DataTemplate)System.Windows.Application.Current.Resources["DbPersistenceHeaderIcon"]!, (DataTemplate)System.Windows.Application.Current.Resources["DbPersistenceIcon"]!, width: 30, allowEditing: false),
            DataGridComponentFactory.GenerateTemplateColumn(nameof(Measurement.HasError), (DataTemplate)System.Windows.Application.Current.Resources["ErrorStatusHeaderIcon"]!, (DataTemplate)System.Windows.Application.Current.Resources["ErrorStatusIcon"]!, width: 30, allowEditing: false),
            DataGridComponentFactory.GenerateCheckBoxSelectorColumn(nameof(Measurement.IsSelected), width: 40),
            DataGridComponentFactory.GenerateNumericColumn(_localizationService.GetStringFromKey("LOC_Index_Column_Header"), nameof(Measurement.MeasurementIndex), allowEditing: true, allowSorting: true, numberDecimalDigits: 0, visibility: false, textAlignment: TextAlignment.Center),
            DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_Sample_Column_Header"), nameof(Measurement.Sample), allowEditing: true, allowSorting: true),
            DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_Batch_Column_Header"), nameof(Measurement.Batch), allowEditing: true, allowSorting: true),
            DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_Project_Header"), nameof(Measurement.ProjectSerial), allowEditing: false, allowSorting: true),
            DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_UCID_Header"), nameof(Measurement.UCID), allowEditing: false, allowSorting: true, allowHiding: false),
            DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_Batch_Combined_Header"), nameof(Measurement.ResultType), allowEditing: false, allowSorting: true, allowHiding: true, visibility: true),
            DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_Comments_Column_Header"), nameof(Measurement.UserComments), true, true, TextWrapping.Wrap, TextTrimming.CharacterEllipsis),
        };

        // The serial-number column is read-only and cannot be hidden. The date column puts the
        // time before the date: hours:minutes:seconds, then year-month-day.
        _sharedTrailingColumns = new()
        {
            DataGridComponentFactory.GenerateTextColumn(_localizationService.GetStringFromKey("LOC_SerialNumber_Column_Header"), nameof(Measurement.InstrumentSn), false, true, allowHiding: false),
            DataGridComponentFactory.GenerateDateTimeColumn(_localizationService.GetStringFromKey("LOC_Date_Column_Header"), nameof(Measurement.DateCreated), "HH:mm:ss, yyyy-MM-dd", DateTimePattern.ShortDate)
        };

        // Runs only after both shared groups are assigned, because GetModuleColumns enumerates
        // them; a null group would make AddColumns throw. Each module gets an id from
        // TamsModuleIds, a Name equal to the enum member's text, a localized display name, an
        // empty collection and its calibration list: Focus for both gloss modules and nothing for
        // the visual demo.
        _availableModules = [new TamsModule(TamsModuleIds.HighGloss, GetModuleName(TamsModuleNames.HighGloss),
                                 _localizationService.GetStringFromKey("LOC_High_Gloss_Module_Name"), [], [
                                     _sharedCalibrations["Focus"],
                                     ],
                                 GetModuleColumns(TamsModuleNames.HighGloss)),
                             new TamsModule(TamsModuleIds.LowGloss, GetModuleName(TamsModuleNames.LowGloss),
                                 _localizationService.GetStringFromKey("LOC_Low_Gloss_Module_Name"), [], [
                                     _sharedCalibrations["Focus"],
                                     ],
                                     GetModuleColumns(TamsModuleNames.LowGloss)),
                             new TamsModule(TamsModuleIds.VisualDemo, GetModuleName(TamsModuleNames.VisualDemo),
                                 _localizationService.GetStringFromKey("LOC_Visual_Demo_Module_Name"), [], [
                                    ],
                                     GetModuleColumns(TamsModuleNames.VisualDemo)),
                             ];
    }

    /// <summary>
    /// Strict lookup. The enum's text is compared with each module's Name, which the constructor
    /// set from the same enum through GetModuleName, so each catalogued member matches. An enum
    /// value with no module throws ArgumentException instead of returning null.
    /// </summary>
    public TamsModule GetModule(TamsModuleNames moduleName)
    {
        var module = _availableModules.Find(m => m.Name == moduleName.ToString());
        return module ?? throw new ArgumentException($"Module with name {moduleName} not found.");
    }

    /// <summary>
    /// Lenient lookup by raw string using C#'s ordinal, case-sensitive string equality, so a name
    /// that differs only in letter case does not match. Returns null when nothing matches.
    /// </summary>
    public TamsModule? GetModuleByName(string moduleName)
    {
        return _availableModules.Find(m => m.Name == moduleName);
    }

    /// <summary>
    /// Matches on the Guid each module received at construction and returns null for an id that no
    /// module carries.
    /// </summary>
    public TamsModule? GetModuleById(Guid moduleId)
    {
        return _availableModules.Find(m => m.Guid == moduleId);
    }

    /// <summary>
    /// Module names are the enum member's identifier text; for example, TamsModuleNames.LowGloss
    /// gives "LowGloss". GetModule relies on this being the same transformation that was used when
    /// the modules were named.
    /// </summary>
    public string GetModuleName(TamsModuleNames moduleName)
    {
        return moduleName.ToString();
    }

    /// <summary>
    /// Appends references from source to target in source order. The column objects are not cloned,
    /// so one instance can sit in several modules' collections and in the tuple returned by
    /// GetExtraColumns.
    /// </summary>
    private static void AddColumns(Columns target, Columns source)
    {
        foreach (var col in source)
        {
            target.Add(col);
        }
    }

    /// <summary>
    /// Assembles one module's full column list in three parts: the base group, the module-specific
    /// numeric columns and the trailing group. Counting the calls gives HighGloss 11 + 10 + 55 + 2
    /// = 78 columns, and LowGloss and VisualDemo 11 + 55 + 2 = 68 each. A new collection is created
    /// on each call, but its shared columns are the same objects every time.
    /// </summary>
    private Columns GetModuleColumns(TamsModuleNames moduleName)
    {
        var moduleColumns = new Columns();
        // Headers here come from the service resolved through the Ioc container at call time, not
        // from the injected field. The container must therefore resolve ILocalizationService by
        // the time this class is constructed.
        var localization = Ioc.Resolve<ILocalizationService>();

        AddColumns(moduleColumns, _sharedBaseColumns);

        // Order of the cases matters: HighGloss jumps into the LowGloss case, so the high-gloss
        // extras come before the common numeric block.
        switch (moduleName)
        {
            // These ten columns exist only for HighGloss and all start hidden. The binding path
            // here is a plain string rather than a nameof, so it must match the row object's
            // property name exactly.
            case TamsModuleNames.HighGloss:
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Contrast_Header"), "Contrast", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Dimension_Header"), "Dimension", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Sharpness_Header"), "Sharpness", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Harmony_Header"), "Harmony", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_LongWave_Header"), "LongWave", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_ShortWave_Header"), "ShortWave", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Tension_Header"), "Tension", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_PciWaviness_Header"), "PCI", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_20_GU_Header"), "Gloss", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_DOI_Header"), "DOI", allowEditing: true, allowSorting: true, visibility: false));
                // C# forbids implicit fall-through out of a non-empty case section, so an explicit
                // goto continues into the common block.
                goto case TamsModuleNames.LowGloss;
            // LowGloss and VisualDemo share this section through stacked labels, so both get
            // exactly the common block and nothing else.
            case TamsModuleNames.LowGloss:
            case TamsModuleNames.VisualDemo:
                // Common numeric block of 55 columns: the first four start hidden and the
                // remaining 51 start visible; all are editable and sortable.
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_OpticalRa_Header"), "OpticalRa", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_OpticalRq_Header"), "OpticalRq", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Waviness_Header"), "Waviness", allowEditing: true, allowSorting: true, visibility: false));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Quality_Header"), "Quality", allowEditing: true, allowSorting: true, visibility: false));
                // From here the columns come in groups of four (Sa, RaX, RaY, RSM), one group per
                // suffix, followed by the three C1 columns at the end.
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Sa1to5_Header"), "Sa_1to5", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaX1to5_Header"), "RaX_1to5", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaY1to5_Header"), "RaY_1to5", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSM1to5_Header"), "RSM_1to5", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Sa1to10_Header"), "Sa_1to10", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaX1to10_Header"), "RaX_1to10", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaY1to10_Header"), "RaY_1to10", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSM1to10_Header"), "RSM_1to10", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Sa0p8_Header"), "Sa_0p8", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaX0p8_Header"), "RaX_0p8", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaY0p8_Header"), "RaY_0p8", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSM0p8_Header"), "RSM_0p8", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_SaA_Header"), "Sa_A", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaXA_Header"), "RaX_A", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaYA_Header"), "RaY_A", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSMA_Header"), "RSM_A", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_SaB_Header"), "Sa_B", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaXB_Header"), "RaX_B", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaYB_Header"), "RaY_B", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSMB_Header"), "RSM_B", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_SaC_Header"), "Sa_C", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaXC_Header"), "RaX_C", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaYC_Header"), "RaY_C", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSMC_Header"), "RSM_C", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_SaD_Header"), "Sa_D", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaXD_Header"), "RaX_D", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaYD_Header"), "RaY_D", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSMD_Header"), "RSM_D", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_SaE_Header"), "Sa_E", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaXE_Header"), "RaX_E", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaYE_Header"), "RaY_E", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSME_Header"), "RSM_E", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_SaLw_Header"), "Sa_Lw", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaXLw_Header"), "RaX_Lw", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaYLw_Header"), "RaY_Lw", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSMLw_Header"), "RSM_Lw", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_SaSw_Header"), "Sa_Sw", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaXSw_Header"), "RaX_Sw", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaYSw_Header"), "RaY_Sw", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSMSw_Header"), "RSM_Sw", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Sa1_Header"), "Sa_1", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaX1_Header"), "RaX_1", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaY1_Header"), "RaY_1", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSM1_Header"), "RSM_1", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_Sa2_Header"), "Sa_2", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaX2_Header"), "RaX_2", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RaY2_Header"), "RaY_2", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_RSM2_Header"), "RSM_2", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_C1_Header"), "C1", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_C1X_Header"), "C1x", allowEditing: true, allowSorting: true, visibility: true));
                moduleColumns.Add(DataGridComponentFactory.GenerateNumericColumn(localization.GetStringFromKey("LOC_C1Y_Header"), "C1y", allowEditing: true, allowSorting: true, visibility: true));
                // Ends the switch for all three handled modules; the trailing group is appended
                // afterwards.
                break;
            // Any other TamsModuleNames value, including an integer cast to the enum, throws
            // ArgumentOutOfRangeException carrying the rejected value.
            default:
                throw new ArgumentOutOfRangeException(nameof(moduleName), moduleName, null);
        }

        // Appended last, so serial number and date always follow the measurement values.
        AddColumns(moduleColumns, _sharedTrailingColumns);

        return moduleColumns;
    }

    /// <summary>
    /// The tuple holds the field instances themselves, not copies; they contain the same column
    /// objects that were already placed in every module's collection.
    /// </summary>
    public (Columns, Columns) GetExtraColumns()
    {
        // Returns the shared base columns (before module columns) and shared trailing columns (after module columns).
        return (_sharedBaseColumns, _sharedTrailingColumns);
    }

    /// <summary>
    /// An id that matches no module yields an empty list rather than an exception.
    /// </summary>
    public List<PdfData> GetPdfColumnsFor(Guid moduleId)
    {
        var module = GetModuleById(moduleId);
        if (module is not null)
        {
            // Whatever the module's AvailableColumns holds is passed to the factory, so the PDF
            // column list follows that property.
            return PdfColumnFactory.BuildTamsColumns(module.AvailableColumns);
        }
        return [];
    }

    /// <summary>
    /// moduleId is never read, so any Guid, known or not, gets the same single surface image entry.
    /// A new list is built on each call, so a caller that modifies it does not affect other
    /// callers.
    /// </summary>
    public List<PdfImage> GetPdfImagesFor(Guid moduleId)
    {
        List<PdfImage> imageColumns =
        [
            new PdfImage("surfaceImage","Surface"),
        ];
        return imageColumns;
    }
}
