/*
 * Backs a table control for Aesthetix measurement results, keeping its state in the shared
 * AesthetixResultService singleton. The constructor resets that service to one pager page and one
 * default batch that points at it, selects that batch, and loads the current user's module
 * configuration. Then it calls Create_Appropriate_Columns. The HDR and indicator commands all work
 * on ResultsService.ExpandedResult: the HDR image is rescaled from its normalised copy, and 2D
 * gloss and texture profiles are cut from that result's 3D data at the indicator position. The
 * saving and loading flags drive the export and import commands' can-execute state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using AppearanceElementsApp.Core.Base.Services.Dialog;
using Jalsavo.SeltaVex.Services.Dialog;
using AppearanceElementsApp.Core.Business.Services.Localization;
using Jalsavo.SeltaVex.Services.Localization;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using System.Windows;
using PdfExport;
using System.Windows.Media.Imaging;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Image_Manipulation;
using Jalsavo.SeltaVex;
using Jalsavo.SeltaVex.Helpers;
using Newtonsoft.Json;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.Business.Services.Vault;
using Syncfusion.UI.Xaml.Grid;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Syncfusion.Data.Extensions;
using Syncfusion.Windows.PropertyGrid;
using System.Windows.Media.Effects;
using AppearanceElementsApp.Base.Aspects;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;
public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IRecipient<AesthetixDbResultAddedMessage>, IRecipient<AesthetixDbResultRemovedMessage>, IRecipient<ExternalDbResultUpdatedMessage>
{
    private readonly IDialogService _dialogService;
    private readonly ILocalizationService _localizationService;
    private readonly IVaultService _vaultService;
    
    #region Class Properties

    /// <summary>
    /// Every command reads ExpandedResult through this shared instance, so changes made here are
    /// visible to anything else holding AesthetixResultService.Instance.
    /// </summary>
    [ObservableProperty] private AesthetixResultService _resultsService = AesthetixResultService.Instance;
    [ObservableProperty] private ObservableCollection<GridSummaryRow> _sfGridGroupSummaryRows = new();
    [ObservableProperty] private GroupColumnDescriptions _sfGridGroupColumnDescriptions = new();
    public AesthetixDevice AesthetixDevice { get; }
    [ObservableProperty] private UserConfiguredModule _currentUserConfiguredModule;
    /// <summary>
    /// Setting IsSaving also raises a change for IsNotSaving and makes ExportResultsCommand check
    /// again whether it can execute; IsLoading below does the same for ImportResultsCommand.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsNotSaving))] [NotifyCanExecuteChangedFor(nameof(ExportResultsCommand))] private bool _isSaving;
    public bool IsNotSaving => !IsSaving;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsNotLoading))] [NotifyCanExecuteChangedFor(nameof(ImportResultsCommand))] private bool _isLoading;
    public bool IsNotLoading => !IsLoading;
    /// <summary>
    /// A change here makes UploadAllCheckedResultsToDatabaseCommand check again whether it can
    /// execute.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(UploadAllCheckedResultsToDatabaseCommand))] private bool _hasSelectedResults;
    [ObservableProperty] private ObservableCollection<object> _selectedResults = new();
    [ObservableProperty] private bool _auxiliaryCameraFeedActive;
    [ObservableProperty] private bool _isTablePageShown;
    [ObservableProperty] private bool _isTableSettingsShown;
    [ObservableProperty] private bool _isTableExternalDbImportShown;
    /// <summary>
    /// Image brightness factor, which ChangeHdrMode sets to 0.1, 1 or 10; it starts at 1, which
    /// leaves the image unscaled.
    /// </summary>
    [ObservableProperty] private double _hdrImageModifier = 1;
    /// <summary>
    /// Mode index read by ChangeHdrMode: 0, 1 and 2 select the factors; any other value falls back
    /// to factor 1.
    /// </summary>
    [ObservableProperty] private int _currentHdrModifier = 1;
    [ObservableProperty] private Point _glossIndicatorCoord;
    [ObservableProperty] private bool _glossIndicatorOrientation;
    [ObservableProperty] private double _glossProfileGraphAxisMax;
    [ObservableProperty] private _2DPlotData _glossProfileGraph = new();
    [ObservableProperty] private Point _cellIndicatorCoord;
    /// <summary>
    /// The texture indicator starts in the true orientation, while the gloss indicator starts in
    /// false.
    /// </summary>
    [ObservableProperty] private bool _cellIndicatorOrientation = true;
    [ObservableProperty] private double _cellProfileGraphAxisMax;
    [ObservableProperty] private _2DPlotData _cellProfileGraph = new();
    
    /// <summary>
    /// Holds the name of a MeasurementStatus member as a string, starting at Stopped.
    /// </summary>
    [ObservableProperty] private string _ledAnimationOn = nameof(MeasurementStatus.Stopped);
    [ObservableProperty] private int _ledAnimationIndex;
    [ObservableProperty] private int _ledAnimationDelay = 1000;
    [ObservableProperty] private bool _histogramsVisible = true;
    /// <summary>
    /// In each of the four histogram groups (area, visibility, hue, brightness), only LED 1 starts
    /// visible.
    /// </summary>
    [ObservableProperty] private bool _led1AreaHistogramVisibleToggle = true;
    [ObservableProperty] private bool _led2AreaHistogramVisibleToggle;
    [ObservableProperty] private bool _led3AreaHistogramVisibleToggle;
    [ObservableProperty] private bool _led4AreaHistogramVisibleToggle;
    [ObservableProperty] private bool _led5AreaHistogramVisibleToggle;
    [ObservableProperty] private bool _led6AreaHistogramVisibleToggle;
    [ObservableProperty] private bool _ledSpotAreaHistogramVisibleToggle;
    [ObservableProperty] private bool _led1VisibilityHistogramVisibleToggle = true;
    [ObservableProperty] private bool _led2VisibilityHistogramVisibleToggle;
    [ObservableProperty] private bool _led3VisibilityHistogramVisibleToggle;
    [ObservableProperty] private bool _led4VisibilityHistogramVisibleToggle;
    [ObservableProperty] private bool _led5VisibilityHistogramVisibleToggle;
    [ObservableProperty] private bool _led6VisibilityHistogramVisibleToggle;
    [ObservableProperty] private bool _ledSpotVisibilityHistogramVisibleToggle;
    [ObservableProperty] private bool _led1HueHistogramVisibleToggle = true;
    [ObservableProperty] private bool _led2HueHistogramVisibleToggle;
    [ObservableProperty] private bool _led3HueHistogramVisibleToggle;
    [ObservableProperty] private bool _led4HueHistogramVisibleToggle;
    [ObservableProperty] private bool _led5HueHistogramVisibleToggle;
    [ObservableProperty] private bool _led6HueHistogramVisibleToggle;
    [ObservableProperty] private bool _ledSpotHueHistogramVisibleToggle;
    [ObservableProperty] private bool _led1BrightnessHistogramVisibleToggle = true;
    [ObservableProperty] private bool _led2BrightnessHistogramVisibleToggle;
    [ObservableProperty] private bool _led3BrightnessHistogramVisibleToggle;
    [ObservableProperty] private bool _led4BrightnessHistogramVisibleToggle;
    [ObservableProperty] private bool _led5BrightnessHistogramVisibleToggle;
    [ObservableProperty] private bool _led6BrightnessHistogramVisibleToggle;
    [ObservableProperty] private bool _ledSpotBrightnessHistogramVisibleToggle;

    #endregion
    
    #region Constructor
    
    public ModuleAdaptingTableControlViewModel(IDialogService dialogService, ILocalizationService localizationService, IVaultService vaultService)
    {
        _dialogService = dialogService;
        _localizationService = localizationService;
        _vaultService = vaultService;
        // The explicit cast throws InvalidCastException if the current device is some other device
        // type.
        AesthetixDevice = (AesthetixDevice)DeviceService.Instance.CurrentDevice;

        // Replaces any previous pages with a single page labelled "1" at index 0; this must come
        // first because the batch below takes MeasurementPages.First(), which throws on an empty
        // collection.
        ResultsService.MeasurementPages = new ObservableCollection<PagerLink>()
        {
            new PagerLink("1", 0)
        };
        ResultsService.BatchLinks = new ObservableCollection<TableBatchLink>()
        {
            new TableBatchLink(ResultsService.DefaultBatchName)
            {
                LastPagerLink = ResultsService.MeasurementPages.First(),
            },
        };
        // Selects the default batch just created, so the table starts on it.
        ResultsService.SelectedBatchLink = ResultsService.BatchLinks.First();

        var user = UserService.Instance.CurrentUser;
        // Without a logged-in user, CurrentUserConfiguredModule stays null.
        if (user is not null)
        {
            CurrentUserConfiguredModule = UserService.GetUserConfigModuleByModule(user, AesthetixService.Instance.CurrentSelectedModule);
        }
        
        Create_Appropriate_Columns();
    }

    #endregion
    
    #region RelayCommands

    [RelayCommand, LogCommand]
    private void DeleteSampleImage()
    {
        if (ResultsService.ExpandedResult is not null)
        {
            ResultsService.ExpandedResult.SampleImage = null;
        }
    }

    public void RefreshTableData()
    {
        // Returns at once: RefreshBatches runs through RunInThread, and nothing here awaits the
        // result.
        AsyncHelper.RunAndForget(
            AsyncHelper.RunInThread(
                async () =>
                {
                    await ResultsService.RefreshBatches();
                }
            )
        );
    }

    [RelayCommand, LogCommand]
    private void ChangeHdrMode()
    {
        // Example: CurrentHdrModifier 2 gives 10, and 0 gives 0.1; a value such as 5 gives 1.
        var hdrModifier = CurrentHdrModifier switch
        {
            0 => 0.1,
            1 => 1,
            2 => 10,
            _ => 1,
        };

        HdrImageModifier = hdrModifier;
        // The image is rescaled before the gloss profile is rebuilt, and that rebuild also resets
        // the profile's axis maximum from the new factor.
        UpdateHdrImage();
        UpdateGlossProfile();
    }

    private void UpdateHdrImage()
    {
        // With no expanded result or no normalised HDR image, nothing changes and the current
        // HdrImage stays.
        if (ResultsService.ExpandedResult?.HdrImageNormalised is not BitmapSource originalSource)
        {
                return;
        }

        // The multiply always starts from the normalised image, not the last HdrImage, so
        // switching modes several times never compounds the scaling.
        ResultsService.ExpandedResult.HdrImage = SharedImageManipulation.Multiply_Image_Pixel_Value_By_Double(originalSource, HdrImageModifier);
        // Freezing makes the WPF bitmap read-only, so other threads can use it.
        ResultsService.ExpandedResult.HdrImage?.Freeze();
    }

    [RelayCommand, LogCommand]
    private void UpdateGlossIndicatorPosition(Point newPoint)
    {
        GlossIndicatorCoord = newPoint;
        UpdateGlossProfile();
    }

    [RelayCommand, LogCommand]
    private void ChangeGlossGraphOrientation()
    {
        GlossIndicatorOrientation = !GlossIndicatorOrientation;
        UpdateGlossProfile();
    }

    private void UpdateGlossProfile()
    {
        // The axis shrinks as the image is brightened: factor 0.1 gives 1000, 1 gives 100, 10
        // gives 10. ChangeHdrMode never sets a zero factor.
        GlossProfileGraphAxisMax = 100 / HdrImageModifier;

        var comPoint = new Point();
        
        // If the result has no centre-of-mass coordinate, the profile is computed around (0,0).
        if (ResultsService.ExpandedResult?.ComPixelCoord is { } tmpNullablePoint)
        {
            comPoint = tmpNullablePoint;
        }

        // Plot data and gloss value are passed even when null, so
        // Render_2D_Gloss_Graph_From_3D_Graph receives nulls when no result is expanded.
        GlossProfileGraph = Graphing.Render_2D_Gloss_Graph_From_3D_Graph(ResultsService.ExpandedResult?.Gloss3DPlotData, GlossIndicatorOrientation, comPoint, GlossIndicatorCoord, GlossProfileGraphAxisMax, ResultsService.ExpandedResult?.GlossValue);
    }

    [RelayCommand, LogCommand]
    private void UpdateCellIndicatorPosition(Point newPoint)
    {
        CellIndicatorCoord = newPoint;
        UpdateTextureProfile();
    }
    
    [RelayCommand, LogCommand]
    private void ChangeCellGraphOrientation()
    {
        CellIndicatorOrientation = !CellIndicatorOrientation;
        UpdateTextureProfile();
    }
    
    private void UpdateTextureProfile()
    {
        try
        {
            // When Texture3DPlotData is null, maxAxis is null. If any exception is thrown,
            // CellProfileGraph keeps its previous value and an error dialog with code 22 shows the
            // exception message.
            CellProfileGraph = Graphing.Render_2D_Graph_From_3D_Graph(ResultsService.ExpandedResult?.Texture3DPlotData, CellIndicatorOrientation, CellIndicatorCoord, maxAxis: ResultsService.ExpandedResult?.Texture3DPlotData?.HeightData.Max());
        }
        catch (Exception e)
        {
            // sometimes the graph user selects is the 'empty' graph, which throws an invalid operation exception when we call Max()
            _dialogService.ShowErrorMessage(22, "LOC_Error", "LOC_Extract_2D_Data_Error", e.Message);
        }
    }

    #endregion
}
