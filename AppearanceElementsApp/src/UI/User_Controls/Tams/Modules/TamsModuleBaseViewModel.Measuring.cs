using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules;

/// <summary>
/// State shared by the TAMS measuring runs and the table columns of the bands.
/// </summary>
public abstract partial class TamsModuleBaseViewModel
{
    #region Fields

    /// <summary>
    /// The chain of result additions; each measurement is added after the one before it.
    /// </summary>
    private static Task _addTask = Task.CompletedTask;

    /// <summary>
    /// State of the "multiple measurements" run.
    /// </summary>
    private static MultiMeasureStates _multiMeasureActive = MultiMeasureStates.Idle;

    /// <summary>
    /// Column suffixes of the bands whose name (without "Band ") is not the suffix itself, as the result
    /// converter maps them onto the result fields (Sa_0p8, Sa_1to5, Sa_Lw, ...).
    /// </summary>
    private static readonly Dictionary<string, string> _bandSuffixMap = new(StringComparer.Ordinal)
    {
        ["[0-0.8]"] = "0p8",
        ["[1-5]"] = "1to5",
        ["[1-10]"] = "1to10",
        ["Longwave"] = "Lw",
        ["Shortwave"] = "Sw"
    };

    #endregion

    #region Methods

    /// <summary>
    /// Hands a measured result on: while the module shows its measurement preview the result waits there to
    /// be accepted or rejected; otherwise it is stored and added to the table in the selected batch.
    /// </summary>
    private static Task AddMeasurementTesting(TamsCompositeResult compositeResult, UserConfiguredTamsModule userConfiguredModule)
    {
        // While the preview is visible the result is only held as PreviewResult. Nothing is
        // stored, and the returned task is already complete.
        if (NavigationService.Instance.CurrentAlgoViewModel is { IsPreviewVisible: true } algoViewModel)
        {
            algoViewModel.PreviewResult = compositeResult;
            return Task.CompletedTask;
        }

        var resultsService = TamsResultService.Instance;
        var batchName = resultsService.SelectedBatchLink?.Name ?? string.Empty;
        // Both the default batch and having no selected batch store an empty batch name.
        compositeResult.Batch = batchName == resultsService.DefaultBatchName ? string.Empty : batchName;

        return resultsService.AddResultInternally(compositeResult, userConfiguredModule.Module);
    }

    #endregion
}
