/*
 * Gives a measurement button bindable dependency properties for its command, busy state, target
 * and running measurement counts, and timer status, progress and interval. The class only loads
 * its XAML, so whatever binds to the control sets these values and the markup reads them. Nothing
 * here links one property to another: a change to one never updates the rest.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.UI.User_Controls.ConfigurableMeasurementButton;

[INotifyPropertyChanged]
public partial class ConfigurableMeasurementButton : UserControl
{
    /// <summary>
    /// The default is null, so the button has no command to run until one is bound.
    /// </summary>
    public static readonly DependencyProperty ButtonActionCommandProperty = DependencyProperty.Register(
        nameof(ButtonActionCommand),
        typeof(ICommand),
        typeof(ConfigurableMeasurementButton),
        new UIPropertyMetadata(default(ICommand)));

    public ICommand ButtonActionCommand
    {
        get => (ICommand)GetValue(ButtonActionCommandProperty);
        set => SetValue(ButtonActionCommandProperty, value);
    }

    public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
        nameof(IsBusy),
        typeof(bool),
        typeof(ConfigurableMeasurementButton),
        new FrameworkPropertyMetadata(default(bool)));

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    public static readonly DependencyProperty MeasurementCountProperty = DependencyProperty.Register(
        nameof(MeasurementCount),
        typeof(int),
        typeof(ConfigurableMeasurementButton),
        new FrameworkPropertyMetadata(1)
    );

    public int MeasurementCount
    {
        get => (int)GetValue(MeasurementCountProperty);
        set => SetValue(MeasurementCountProperty, value);
    }

    /// <summary>
    /// This holds a status string that defaults to "Stopped", not a bool, so bindings must supply
    /// text.
    /// </summary>
    public static readonly DependencyProperty IsTimerActiveProperty = DependencyProperty.Register(
        nameof(IsTimerActive), typeof(string), typeof(ConfigurableMeasurementButton),
        new FrameworkPropertyMetadata("Stopped"));
    
    public string IsTimerActive
    {
        get => (string)GetValue(IsTimerActiveProperty); 
        set => SetValue(IsTimerActiveProperty, value);  
    }
    
    public static readonly DependencyProperty TimerProgressProperty = DependencyProperty.Register(
        nameof(TimerProgress), typeof(double), typeof(ConfigurableMeasurementButton),
        new FrameworkPropertyMetadata(default(double))
    );

    public double TimerProgress
    {
        get => (double)GetValue(TimerProgressProperty);
        set => SetValue(TimerProgressProperty, value);
    }
    
    /// <summary>
    /// This defaults to 0 until bound. The code here never reads it or checks its range.
    /// </summary>
    public static readonly DependencyProperty TimerIntervalProperty = DependencyProperty.Register(
        nameof(TimerInterval), typeof(int), typeof(ConfigurableMeasurementButton),
        new FrameworkPropertyMetadata(default(int))
    );

    public int TimerInterval
    {
        get => (int)GetValue(TimerIntervalProperty);
        set => SetValue(TimerIntervalProperty, value);
    }

    /// <summary>
    /// This also starts at 1, so both counts are equal on a new control.
    /// </summary>
    public static readonly DependencyProperty CurrentMeasurementCountProperty = DependencyProperty.Register(
        nameof(CurrentMeasurementCount),
        typeof(int),
        typeof(ConfigurableMeasurementButton),
        new FrameworkPropertyMetadata(1)
    );

    public int CurrentMeasurementCount
    {
        get => (int)GetValue(CurrentMeasurementCountProperty);
        set => SetValue(CurrentMeasurementCountProperty, value);
    }
    public ConfigurableMeasurementButton()
    {
        // This only loads the markup. All further state arrives through the dependency properties
        // above.
        InitializeComponent();
    }


}
