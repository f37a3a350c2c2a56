using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.Tams.TamsCalibrationManager;

/// <summary>
/// The TAMS calibration wizard: the device's calibrations, their steps and the buttons that walk through them.
/// Its DataContext is the <see cref="TamsCalibrationManagerViewModel"/>.
/// </summary>
public partial class TamsCalibrationManagerControl : UserControl
{
    #region Dependency properties

    /// <summary>
    /// Close command property.
    /// </summary>
    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand),
            typeof(TamsCalibrationManagerControl),
            new PropertyMetadata(null));

    /// <summary>
    /// Closes the calibration manager.
    /// </summary>
    public ICommand CloseCommand
    {
        get => (ICommand)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Creates the control.
    /// </summary>
    public TamsCalibrationManagerControl()
    {
        InitializeComponent();
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Starts the calibration the user picks in the list.
    /// </summary>
    private void PartDaGrdCalibrations_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores selection changes that only remove items. The DataContext must be the
        // TamsCalibrationManagerViewModel.
        if (DataContext is TamsCalibrationManagerViewModel viewModel && e.AddedItems.Count > 0 && sender is DataGrid dataGrid)
        {
            // If the chosen entry is unlicensed, this shows the licence message instead of
            // starting the calibration.
            viewModel.ChangeCalibrationByIndex(dataGrid.SelectedIndex);
        }
    }

    #endregion
}
