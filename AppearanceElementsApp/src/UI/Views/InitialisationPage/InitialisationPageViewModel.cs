using System;
using AppearanceElementsApp.Business.Services.App;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.UI.Views.InitialisationPage;

/// <summary>
/// The view model for the <see cref="InitialisationPageView"/>.
/// </summary>
public partial class InitialisationPageViewModel : ObservableRecipient, IDisposable
{
    /// <summary>
    /// Gets the text shown under the loading spinner, mirrored from
    /// <see cref="AppService.LoadingStatusText"/>.
    /// </summary>
    public string StatusText => AppService.Instance.LoadingStatusText;

    /// <summary>
    /// Gets the determinate progress value (0-100), mirrored from
    /// <see cref="AppService.LoadingProgressValue"/>.
    /// </summary>
    public double ProgressValue => AppService.Instance.LoadingProgressValue;

    /// <summary>
    /// Gets or sets whether the troubleshooting panel is shown because initialisation is taking
    /// longer than expected.
    /// </summary>
    [ObservableProperty]
    private bool _showLoadingStuckHelp;

    /// <summary>
    /// Initializes a new instance of the <see cref="InitialisationPageViewModel"/> class.
    /// </summary>
    public InitialisationPageViewModel()
    {
        // The singleton keeps a reference to this view model through these handlers until Dispose
        // unsubscribes them.
        AppService.Instance.LoadingStatusTextChanged += OnLoadingStatusTextChanged;
        AppService.Instance.LoadingProgressValueChanged += OnLoadingProgressValueChanged;
    }

    /// <summary>
    /// StatusText and ProgressValue are computed from AppService, so bindings re-read them only
    /// when these notifications are raised.
    /// </summary>
    private void OnLoadingStatusTextChanged(object? sender, EventArgs e) => OnPropertyChanged(nameof(StatusText));

    private void OnLoadingProgressValueChanged(object? sender, EventArgs e) => OnPropertyChanged(nameof(ProgressValue));

    /// <inheritdoc/>
    public void Dispose()
    {
        AppService.Instance.LoadingStatusTextChanged -= OnLoadingStatusTextChanged;
        AppService.Instance.LoadingProgressValueChanged -= OnLoadingProgressValueChanged;
    }
}
