/*
 * Holds the observable state of a view model that is registered to receive messages about results
 * being added, removed or updated. The CommunityToolkit source generator turns each underscored
 * field marked [ObservableProperty] into a public property that raises change notifications.
 * Attribute links make command availability be re-checked whenever a flag changes, and paired
 * flags expose both senses of saving and loading. The other fields hold display state: page
 * visibility, HDR image settings, gloss and cell profile indicators with their plots, LED
 * animation and per-LED histogram toggles.
 */
using AppearanceElementsApp.Agnostics;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Pages.Aesthetix;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Entities.Laser.Appearance;
using Newtonsoft.Json;
using Syncfusion.UI.Xaml.Grid;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IRecipient<AesthetixDbResultAddedMessage>, IRecipient<AesthetixDbResultRemovedMessage>, IRecipient<ExternalDbResultUpdatedMessage>
{
    [ObservableProperty]
    private UserConfiguredModule? _currentUserConfiguredModule = new();
    /// <summary>
    /// Setting IsSaving through the generated property also raises PropertyChanged for IsNotSaving
    /// and makes ExportResultsCommand re-check whether it can execute; assigning the field directly
    /// skips both notifications.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotSaving))]
    [NotifyCanExecuteChangedFor(nameof(ExportResultsCommand))]
    private bool _isSaving = false;
    /// <summary>
    /// Has no backing field, so bindings learn of its change only through the notification raised
    /// when IsSaving is set.
    /// </summary>
    public bool IsNotSaving => !IsSaving;

    /// <summary>
    /// Follows the same pattern as IsSaving, tied to IsNotLoading and ImportResultsCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotLoading))]
    [NotifyCanExecuteChangedFor(nameof(ImportResultsCommand))]
    private bool _isLoading = false;
    public bool IsNotLoading => !IsLoading;

    /// <summary>
    /// Each change to this flag makes UploadAllCheckedResultsToDatabaseCommand re-evaluate whether
    /// it can execute.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UploadAllCheckedResultsToDatabaseCommand))]
    private bool _hasSelectedResults = false;
    
    /// <summary>
    /// Items are typed as object, so code reading the selection has to cast each entry.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<object> _selectedResults = [];


    [ObservableProperty]
    private ObservableCollection<GridSummaryRow> _sfGridGroupSummaryRows = [];

    [ObservableProperty]
    private GroupColumnDescriptions _sfGridGroupColumnDescriptions = [];

    [ObservableProperty]
    private bool _auxiliaryCameraFeedActive = false;

    [ObservableProperty]
    private bool _isTablePageShown = true;

    [ObservableProperty]
    private bool _isTableSettingsShown = false;

    [ObservableProperty]
    private bool _isTableExternalDbImportShown = false;    

    [ObservableProperty]
    private double _hdrImageModifier = 0.5;

    [ObservableProperty]
    private int _currentHdrModifier = 0;

    [ObservableProperty]
    private Point _glossIndicatorCoord = new();

    [ObservableProperty]
    private bool _glossIndicatorOrientation = false;

    [ObservableProperty]
    private double _glossProfileGraphAxisMax = 80;

    /// <summary>
    /// The collection-expression initializer starts the plot empty rather than null.
    /// </summary>
    [ObservableProperty]
    private _2DPlotData _glossProfileGraph = [];





    [ObservableProperty]
    private Point _cellIndicatorCoord = new();

    [ObservableProperty]
    private bool _cellIndicatorOrientation = false;

    [ObservableProperty]
    private double _cellProfileGraphAxisMax = 80;

    [ObservableProperty]
    private _2DPlotData _cellProfileGraph = [];



    [ObservableProperty]
    private string _ledAnimationOn = "None";

    [ObservableProperty]
    private int _ledAnimationIndex = 0;

    [ObservableProperty]
    private int _ledAnimationDelay = 210;







    // Toggable plot properties

    [ObservableProperty]
    private bool _histogramsVisible = false;

    /// <summary>
    /// Each LED area histogram has its own independent toggle, all starting hidden;
    /// HistogramsVisible is a separate flag and is not derived from them.
    /// </summary>
    [ObservableProperty]
    private bool _led1AreaHistogramVisibleToggle = false;

    [ObservableProperty]
    private bool _led2AreaHistogramVisibleToggle = false;

    [ObservableProperty]
    private bool _led3AreaHistogramVisibleToggle = false;

    [ObservableProperty]
    private bool _led4AreaHistogramVisibleToggle = false;

    [ObservableProperty]
    private bool _led5AreaHistogramVisibleToggle = false;

    [ObservableProperty]
    private bool _led6AreaHistogramVisibleToggle = false;

}
