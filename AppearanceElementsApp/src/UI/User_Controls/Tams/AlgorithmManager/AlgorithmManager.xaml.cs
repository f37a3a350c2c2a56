/*
 * Hosts a band-editing panel whose bindable flag and close/accept commands are supplied by the
 * parent, while the code-behind handles two things: a band checkbox toggle asks the view model to
 * recompute its current bands, and the two band grids are kept so that at most one has a selected
 * row.
 */
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Models;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.Tams.AlgorithmManager;

public partial class AlgorithmManager : UserControl
{
    /// <summary>
    /// Defaults to false, so editing stays enabled unless the parent binds it to true.
    /// </summary>
    public static readonly DependencyProperty EditBandDisabledProperty =
        DependencyProperty.Register(nameof(EditBandDisabled), typeof(bool), typeof(AlgorithmManager), new FrameworkPropertyMetadata(false));

    public bool EditBandDisabled
    {
        get => (bool)GetValue(EditBandDisabledProperty);
        set => SetValue(EditBandDisabledProperty, value);
    }

    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(AlgorithmManager), new PropertyMetadata(null));

    public ICommand CloseCommand
    {
        get => (ICommand)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    public static readonly DependencyProperty AcceptCommandProperty =
        DependencyProperty.Register(nameof(AcceptCommand), typeof(ICommand), typeof(AlgorithmManager), new PropertyMetadata(null));

    public ICommand AcceptCommand
    {
        get => (ICommand)GetValue(AcceptCommandProperty);
        set => SetValue(AcceptCommandProperty, value);
    }

    public AlgorithmManager()
    {
        InitializeComponent();
    }

    private void CheckBox_Changed(object sender, RoutedEventArgs e)
    {
        // Only checkboxes bound to a BandProperties row count, and only when this control's
        // DataContext is an AlgorithmManagerViewModel; anything else is ignored.
        if (sender is CheckBox { DataContext: BandProperties } && DataContext is AlgorithmManagerViewModel viewModel)
        {
            viewModel.UpdateCurrentBands();
        }
    }

    private void BandsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The null check stops the two handlers from bouncing: clearing the other grid raises its
        // SelectionChanged with no selected item, which then does nothing.
        if (BandsDataGrid.SelectedItem != null)
        {
            CustomBandsDataGrid.SelectedItem = null;
        }
    }

    private void CustomBandsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CustomBandsDataGrid.SelectedItem != null)
        {
            BandsDataGrid.SelectedItem = null;
        }
    }

}
