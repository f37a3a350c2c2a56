/*
 * Code-behind for the right panel's buttons. Each drop or click handler casts the button's
 * DataContext to TamsModuleBaseViewModel and runs the matching command, passing the event
 * arguments through. The export and save-to-database drops catch any exception and show an error
 * message box with the exception text. The delete and Ometrix handlers let exceptions propagate,
 * and the screenshot button resolves its service from the IoC container.
 */
using System;
using System.CodeDom.Compiler;
using AppearanceElementsApp.Business.Services.App;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.RightPanel
{
    /// <summary>
    /// Interaction logic for RightPanelUserControl.xaml
    /// </summary>
    public partial class RightPanelUserControl : UserControl
    {
        public RightPanelUserControl()
        {
            InitializeComponent();
        }

        private void ExportDrop(object sender, DragEventArgs e)
        {
            try
            {
                ((TamsModuleBaseViewModel)((Button)sender).DataContext).ExportDropCommand.Execute(e);
            }
            catch (Exception ex)
            {

                // The two string keys select the title and message, and ex.Message is passed as
                // the message's argument.
                Ioc.Resolve<IDialogService>().ShowMessageBox(
                    "LOC_Error",
                    "LOC_Error_Unable_To_Export", [ex.Message],
                    MessageIcons.Error);
            }

        }

        private void SaveToDatabaseDrop(object sender, DragEventArgs e)
        {
            try
            {
                ((TamsModuleBaseViewModel)((Button)sender).DataContext).SaveToDatabaseDropCommand.Execute(e);
            }
            catch (Exception ex)
            {


                Ioc.Resolve<IDialogService>().ShowMessageBox(
                    "LOC_Error",
                    "LOC_Error_Unable_To_Save_To_Database", [ex.Message],
                    MessageIcons.Error);
            }
        }

        /// <summary>
        /// Unlike the export and save drops, a failure here is not caught.
        /// </summary>
        private void Btn_Delete_Drop(object sender, DragEventArgs e)
        {
            ((TamsModuleBaseViewModel)((Button)sender).DataContext).DeleteDropCommand.Execute(e);
        }

        private void Btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            ((TamsModuleBaseViewModel)((Button)sender).DataContext).DeleteCommand.Execute(e);
        }
        private void OpenOmetrixClick(object sender, RoutedEventArgs e)
        {
            ((TamsModuleBaseViewModel)((Button)sender).DataContext).OpenOmetrixCommand.Execute(e);
        }
        private void Btn_Screenshot_Click(object sender, RoutedEventArgs e)

        {
            // The screenshot service is resolved from the container on every click, so it must be
            // registered before the button is used.
            Ioc.Resolve<IScreenshotService>().TakeScreenshot();
        }
    }
}
