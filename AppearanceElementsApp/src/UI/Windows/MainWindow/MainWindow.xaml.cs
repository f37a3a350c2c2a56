/*
 * Runs the main window's close and shutdown flow and scales its layout to the window size. A first
 * close request is always cancelled. After an optional unsaved-data confirmation, it is replaced
 * by an asynchronous shutdown that hides the window, awaits the app service's two shutdown steps,
 * then closes for real. ScaleValue comes from the window size against a 1920 by 1080 base and is
 * coerced to be at least 0.1 and never NaN.
 */
using AppearanceElementsApp.Business.Services.App;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using System.ComponentModel;
using System.Windows;
using System.Windows.Shell;

namespace AppearanceElementsApp.UI.Windows.MainWindow;

public partial class MainWindow : Window
{
    #region Variables

    /// <summary>
    /// Stays false until shutdown has finished, so every Closing event is cancelled until then and
    /// only the Close call inside InitiateShutdown gets through.
    /// </summary>
    private bool _allowClose;
    private readonly IDialogService _dialogService;

    #endregion

    #region Contructor

    public MainWindow(IDialogService dialogService)
    {
        InitializeComponent();
        _dialogService = dialogService;

        // Gives the dialog service this window, the UI dispatcher and the app version; the close
        // confirmation below is shown through this service.
        _dialogService.Initialize(AppService.Instance.GetCurrentVersion(), this, Application.Current.Dispatcher);
    }

    #endregion

    #region Event Methods

    /// <summary>
    /// Raised when the window closing
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainWindowClosing(object sender, CancelEventArgs e)
    {
        // Cancel first so the window stays open while shutdown runs; once _allowClose is set, the
        // close proceeds and the handler returns here.
        e.Cancel = !_allowClose;

        if (e.Cancel == false)
        {
            return;
        }

        if (AppService.Instance.AppDataDirty)
        {
            ((MainWindowViewModel)DataContext).TaskBarProgressState = TaskbarItemProgressState.Error;

            bool result = _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Close_Application_Warning",
                icon: MessageIcons.Warning);

            ((MainWindowViewModel)DataContext).TaskBarProgressState = TaskbarItemProgressState.None;

            // Answering no leaves the close cancelled and starts no shutdown.
            if (result == false)
            {
                return;
            }
        }

        // Not awaited, so the handler returns at once with the close still cancelled.
        AsyncHelper.RunAndForget(InitiateShutdown());
    }

    private async Task InitiateShutdown()
    {
        Hide();

        RLog.Info("Main window closing...");

        await AppService.Instance.RequestShutdown();
        await AppService.Instance.FinishShutdown();

        // Set before Close so MainWindowClosing lets this second close through instead of starting
        // shutdown again.
        _allowClose = true;
        Close();
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Raised when the windows closed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainWindowClosed(object sender, EventArgs e)
    {
        RLog.Info("Main window closed.");
    }

    /// <summary>
    /// Raised when the window content has been rendered.
    /// </summary>
    private void MainWindowContentRendered(object sender, EventArgs e)
    {
        (DataContext as MainWindowViewModel)?.NotifyContentRendered();
    }

    #endregion

    #region Scale Properties methods

    #region ScaleValue

    public static readonly DependencyProperty ScaleValueProperty =
        DependencyProperty.Register("ScaleValue", typeof(double), typeof(MainWindow),
            new UIPropertyMetadata(1.0, null, OnCoerceScaleValue));

    public double ScaleValue
    {
        get => (double)GetValue(ScaleValueProperty);
        set => SetValue(ScaleValueProperty, value);
    }

    private static object OnCoerceScaleValue(DependencyObject o, object value)
    {
        if (o is MainWindow mainWindow)
        {
            return mainWindow.OnCoerceScaleValue((double)value);
        }

        return value;
    }

    protected virtual double OnCoerceScaleValue(double value)
    {
        if (double.IsNaN(value))
        {
            return 1.0;
        }

        // Floors the scale at 0.1 so a tiny or zero-sized window never yields a zero or negative
        // scale.
        value = Math.Max(0.1, value);
        return value;
    }

    #endregion

    /// <summary>
    /// Raised when the size of the grid has changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainGrid_SizeChanged(object sender, EventArgs e)
    {
        CalculateScale();
    }

    private void CalculateScale()
    {
        //get the percentage size based on a base resolution of 1920 x 1080
        double yScale = ActualHeight / 1080f;
        // Example: a 960 by 1080 window gives xScale 0.5 and yScale 1, and Min picks 0.5 so the
        // layout fits both ways.
        double xScale = ActualWidth / 1920f;

        double value = Math.Min(xScale, yScale);
        ScaleValue = (double)OnCoerceScaleValue(MainGrid, value);
    }

    #endregion
}
