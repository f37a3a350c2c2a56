/*
 * Forwards the side panel's button drops and clicks to commands on the module view model held in
 * each button's DataContext, passing the event args as the command parameter. Only the export and
 * save drops catch failures, showing them through the dialog service. The screenshot button calls
 * a resolved service directly.
 */
namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.RightPanel;

public partial class RightPanelUserControl
{
    public RightPanelUserControl()
    {
        InitializeComponent();
    }
    
    private void ExportDrop(object sender, System.Windows.DragEventArgs e)
    {
        try
        {
            // Both casts are direct, so a sender that is not a Button, or a DataContext of another
            // type, throws here and the error dialog is shown.
            var dataContext = (AesthetixModuleBaseViewModel)((System.Windows.Controls.Button)sender).DataContext;
            dataContext.ExportDropCommand.Execute(e);
        }
        catch (System.Exception exception)
        {
            // The exception message is passed as the only argument alongside the two text keys.
            Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<Jalsavo.SeltaVex.Services.Dialog.IDialogService>().ShowMessageBox(
                "LOC_Error", 
                "LOC_Error_Unable_To_Export", 
                [exception.Message],
                Jalsavo.SeltaVex.Services.Dialog.MessageIcons.Error);
        }
    }
    
    private void SaveToDatabaseDrop(object sender, System.Windows.DragEventArgs e)
    {
        try
        {
            var dataContext = (AesthetixModuleBaseViewModel)((System.Windows.Controls.Button)sender).DataContext;
            dataContext.SaveToDatabaseDropCommand.Execute(e);
        }
        catch (System.Exception exception)
        {
            Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<Jalsavo.SeltaVex.Services.Dialog.IDialogService>().ShowMessageBox(
                "LOC_Error", 
                "LOC_Error_Unable_To_Save_To_Database",
                [exception.Message],
                Jalsavo.SeltaVex.Services.Dialog.MessageIcons.Error);
        }
    }
    
    private void DeleteDrop(object sender, System.Windows.DragEventArgs e)
    {
        // This handler has no catch, so a failed cast or a command exception propagates to the
        // caller.
        var dataContext = (AesthetixModuleBaseViewModel) ((System.Windows.Controls.Button)sender).DataContext;
        dataContext.DeleteDropCommand.Execute(e);
    }

    private void DeleteClick(object sender, System.Windows.RoutedEventArgs e)
    {
        var dataContext = (AesthetixModuleBaseViewModel) ((System.Windows.Controls.Button)sender).DataContext;
        dataContext.DeleteCommand.Execute(e);
    }
    
    private void OpenOmetrixClick(object sender, System.Windows.RoutedEventArgs e)
    {
        var dataContext = (AesthetixModuleBaseViewModel) ((System.Windows.Controls.Button)sender).DataContext;
        dataContext.OpenOmetrixCommand.Execute(e);
    }
    
    private void ScreenshotClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // The service is resolved from the container on each click rather than kept in a field.
        var screenshotService = Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<AppearanceElementsApp.Business.Services.App.IScreenshotService>();
        screenshotService.TakeScreenshot();
    }
}
