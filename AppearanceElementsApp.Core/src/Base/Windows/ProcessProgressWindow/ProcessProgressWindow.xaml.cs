/*
 * Progress dialog window that binds to its own ProcessProgressViewModel and hands it out as the
 * handler for running work. The view model closes the window through the Close method passed to
 * it, and the closing handler blocks any other close, turning it into a cancellation request.
 */
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Localization;
using System.Windows;
using System.Windows.Threading;

namespace AppearanceElementsApp.Core.Base.Windows.ProcessProgressWindow;

public partial class ProcessProgressWindow : Window
{
    private readonly ILocalizationService? _localizationService;

    private ProcessProgressViewModel ViewModel { get; } = new ProcessProgressViewModel();

    public ProcessProgressWindow()
    {
        
    }

    /// <summary>
    /// Passing the window's Close lets the view model close the window once it has set CanClose.
    /// </summary>
    public ProcessProgressWindow(ILocalizationService? localizationService, Dispatcher dispatcher) : this()
    {
        _localizationService = localizationService;
        InitializeComponent();
        DataContext = ViewModel;
        ViewModel.Initialize(localizationService, Close, dispatcher);
    }

    public IProcessProgressHandler GetHandler()
    {
        return ViewModel;
    }

    private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (ViewModel.CanClose)
            return;

        // A user close is always refused here; the window only closes after the work calls Close
        // on the handler.
        e.Cancel = true;

        if(ViewModel.CancellationTokenSource != null)
        {
            // Signals the running work to stop and shows a stopping title while it winds down.
            ViewModel.CancellationTokenSource.Cancel();

            if(_localizationService != null)
            {
                ViewModel.SetTitle(_localizationService.GetStringFromKey("LOC_Stopping"));
            }
        }
    }
}
