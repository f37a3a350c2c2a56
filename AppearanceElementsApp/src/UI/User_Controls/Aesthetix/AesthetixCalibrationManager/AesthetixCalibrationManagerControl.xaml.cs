/*
 * Code-behind for a calibration manager user control. It exposes a bindable close command as a
 * dependency property. When a row is newly selected in the calibrations grid, it passes that row's
 * index to the view model held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixCalibrationManager;

/// <summary>
/// Interaction logic for AesthetixCalibrationManagerControl.xaml
/// </summary>
public partial class AesthetixCalibrationManagerControl : UserControl
{
    /// <summary>
    /// Close command property
    /// </summary>
    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register("CloseCommand", typeof(ICommand),
            typeof(AesthetixCalibrationManagerControl),
            new PropertyMetadata(null));
    /// <summary>
    /// Close command getter / setter
    /// </summary>
    public ICommand CloseCommand
    {
        get => (ICommand)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }
    
    public AesthetixCalibrationManagerControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only selections that add an item are forwarded, so clearing the selection leaves the view
    /// model's calibration unchanged.
    /// </summary>
    private void PartDaGrdCalibrations_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // If DataContext is not this view model type, the as-cast yields null and the event is
        // ignored.
        AesthetixCalibrationManagerViewModel viewModel = DataContext as AesthetixCalibrationManagerViewModel;
        
        if (viewModel != null)
        {
            if (e.AddedItems.Count > 0)
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    // The selected row's position, not the item itself, is passed on for the view
                    // model to resolve.
                    int index = dataGrid.SelectedIndex;
                    viewModel.ChangeCalibrationByIndex(index);
                }
                
            }
        }
    }
}
