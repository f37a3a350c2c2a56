/*
 * Code-behind that turns list selections into module switches on the view model held in
 * DataContext. When an item whose Tag is a module enum is selected, the matching switch method on
 * the view model is called. The visual demo entry is first checked against instrument connection
 * and busy state, and the list is put back on the last accepted item if either check fails. The
 * last accepted item is remembered after each selection that gets through. On load, the selected
 * index is synced from the navigation service's current module, and right clicks are blocked so
 * they cannot change the selection.
 */
using AppearanceElementsApp.UI.User_Controls.DeviceManager;
using System;
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Business.Services.App;
using System.Windows.Input;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.UI.Views.AesthetixDeviceView
{
    public partial class AesthetixDeviceView : UserControl
    {
        public AesthetixDeviceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The last selection that was accepted, restored when the visual demo is refused. It
        /// starts as null, so a refusal before any earlier selection clears the list's selection.
        /// </summary>
        object? _previousSelectedItem = null;
        private async void ModuleSelectionOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await UiHelper.UpdateUi();

            // Events that only remove items (AddedItems empty) do nothing, so
            // _previousSelectedItem keeps its value through a bare deselection.
            if (this.DataContext is AesthetixDeviceViewModel viewModel && e.AddedItems.Count > 0)
            {
                // Items that are not a ListViewItem, or whose Tag is not a module enum, skip the
                // switch but are still recorded as the previous item below.
                var tag = (e.AddedItems[0] as ListViewItem)?.Tag;
                if (tag is AesthetixModuleNames val)
                {
                    switch (val)
                    {
                        case AesthetixModuleNames.CrossCutAdhesion:
                            viewModel.ChangeToCrossCutAdhesionModule();
                            break;
                        case AesthetixModuleNames.SurfaceBrilliance:
                            viewModel.ChangeToSurfaceBrillianceModule();
                            break;
                        case AesthetixModuleNames.LinearScratch:
                            viewModel.ChangeToScratchLinearModule();
                            break;
                        case AesthetixModuleNames.PolishingQuality:
                            viewModel.ChangeToPolishingQualityModule();
                            break;
                        case AesthetixModuleNames.EffectFinish:
                            viewModel.ChangeToEffectFinishModule();
                            break;
                        case AesthetixModuleNames.Texture:
                            viewModel.ChangeToTextureModule();
                            break;
                        case AesthetixModuleNames.BoringThickness:
                            viewModel.ChangeToBoringThicknessModule();
                            break;
                        case AesthetixModuleNames.VisualDemo:
                            {
                                if (!viewModel.IsInstrumentConnected())
                                {
                                    //Revert back to previous module selection if no instrument is connected
                                    if (sender is ListView listView)
                                    {
                                        // Reassigning SelectedItem raises SelectionChanged again,
                                        // so this handler runs again with the previous item and
                                        // repeats that item's module switch.
                                        listView.SelectedItem = _previousSelectedItem;
                                    }
                                    e.Handled = false;
                                    // Returning here skips the assignment at the end, so the
                                    // refused demo item is never stored as the previous selection.
                                    return;
                                }
                                if (viewModel.IsInstrumentBusy())
                                {
                                    //Revert back to previous module selection
                                    if (sender is ListView listView)
                                    {
                                        listView.SelectedItem = _previousSelectedItem;
                                    }
                                    e.Handled = false;
                                    return;
                                }

                                viewModel.ChangeToVisualDemoModule();
                                break;
                            }
                            
                        default:
                            break;
                    }
                }

                // Stored only after a switch succeeds or is skipped, so a later refusal restores
                // this item.
                _previousSelectedItem = (sender as ListView)?.SelectedItem;
            }
        }

        private void ModuleSelectionOnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseRightButtonDown tunnels down before the list reacts to the click, so
            // marking it handled here stops the right button from selecting anything.
            e.Handled = true; // prevents right-click selection
        }

        private void AesthetixDeviceView_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AesthetixDeviceViewModel viewModel)
            {
                // Reopening the view selects the entry for the module already shown, which keeps
                // the list and the navigation state in agreement.
                if (viewModel.NavService.CurrentModuleViewModel is not null)
                {
                    viewModel.SelectedModuleIndex =
                        viewModel.GetIndexForModule(viewModel.NavService.CurrentModuleViewModel);
                }
                else
                {
                    // Fixed fallback index used when no module is current yet.
                    viewModel.SelectedModuleIndex = 2;
                }
            }
        }
    }
}
