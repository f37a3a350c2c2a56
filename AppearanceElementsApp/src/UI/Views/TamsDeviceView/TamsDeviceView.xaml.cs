/*
 * Code-behind for a module picker list. When an item whose Tag is a module name is selected, it
 * asks the view model to switch to that module. For the visual demo module it first requires the
 * instrument to be connected and not busy; otherwise it puts the list back on the last accepted
 * item, kept in _previousSelectedItem between selection events. On load, the selected index comes
 * from the navigation service's current algorithm view model, or is 2 when there is none. Right
 * clicks are swallowed so they cannot change the selection.
 */
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Models.Enums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.Views.TamsDeviceView;

public partial class TamsDeviceView : UserControl
{
    /// <summary>
    /// Last selection the handler accepted. It is null until a selection is accepted, so a rejected
    /// first VisualDemo pick clears the selection.
    /// </summary>
    private object _previousSelectedItem;

    public TamsDeviceView()
    {
        InitializeComponent();
    }

    private async void ModuleSelectionOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Awaited before any check, so the module switch runs only after this update completes.
        await UiHelper.UpdateUi();
        if (DataContext is TamsDeviceViewModel viewModel && e.AddedItems.Count > 0)
        {
            // Items whose Tag is not a TamsModuleNames skip the switch but are still recorded as
            // the previous selection below.
            if (((e.AddedItems[0] as ListViewItem)?.Tag is TamsModuleNames selectedModuleTag))
            {
                switch (selectedModuleTag)
                {
                    case TamsModuleNames.VisualDemo:
                        if (!viewModel.IsInstrumentConnected())
                        {
                            // Revert selection to previous module if not connected
                            if (sender is ListView listView)
                            {
                                // In WPF, setting SelectedItem raises SelectionChanged again for
                                // the restored item. The return keeps _previousSelectedItem
                                // unchanged.
                                listView.SelectedItem = _previousSelectedItem;
                            }
                            e.Handled = false;
                            return;
                        }
                        else
                        {
                            if (viewModel.IsInstrumentBusy())
                            {
                                // Revert selection to previous module if device is busy
                                if (sender is ListView listView)
                                {
                                    // Same revert as the not-connected case, for a connected but
                                    // busy instrument.
                                    listView.SelectedItem = _previousSelectedItem;
                                }
                                e.Handled = false;
                                return;
                            }
                            else
                            {
                                viewModel.ChangeToVisualDemoModule();
                            }
                        }
                        break;
                    case TamsModuleNames.HighGloss:
                        viewModel.ChangeToHighGlossModule();
                        break;
                    case TamsModuleNames.LowGloss:
                        viewModel.ChangeToLowGlossModule();
                        break;
                }
            }

            // Reached only when the selection was accepted; both rejection paths return before
            // this line.
            _previousSelectedItem = (sender as ListView)?.SelectedItem;
        }
    }

   

    private void ModuleSelectionOnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        //Avoids changing the selected item of the list, right click should not do anything
        e.Handled = true;
    }

    private void TamsDeviceView_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is TamsDeviceViewModel viewModel)
        {
            if (viewModel.NavService.CurrentAlgoViewModel != null)
            {
                viewModel.SelectedModuleIndex =
                    TamsDeviceViewModel.GetIndexForModule(viewModel.NavService.CurrentAlgoViewModel);
            }
            else
            {
                // Fallback is index 2 of the module list; which module that is depends on the
                // list's item order.
                viewModel.SelectedModuleIndex = 2;
            }
        }
    }
}
