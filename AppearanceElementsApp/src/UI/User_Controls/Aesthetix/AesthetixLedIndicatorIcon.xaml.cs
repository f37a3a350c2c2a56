/*
 * A WPF user control that exposes one primary brush and six indicator brushes as dependency
 * properties, so markup can set, style or bind each colour separately. Each CLR property is a thin
 * wrapper over GetValue and SetValue with no change callbacks, coercion or validation, and the
 * constructor only loads the XAML, so no call order is needed beyond construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix;

public partial class AesthetixLedIndicatorIcon : UserControl
{
    #region Dependency Properties

    /// <summary>
    /// The default is a single black brush created once at registration, and it is shared as the
    /// default by every instance that never sets the property.
    /// </summary>
    public static readonly DependencyProperty IconPrimaryColorProperty = DependencyProperty.Register(
        nameof(IconPrimaryColor),
        typeof(SolidColorBrush),
        typeof(AesthetixLedIndicatorIcon),
        new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black))
    );

    /// <summary>
    /// The indicator brushes default to null, so their getters return null until a value is set,
    /// styled or bound.
    /// </summary>
    public static readonly DependencyProperty IconIndicator0ColorProperty = DependencyProperty.Register(
        nameof(IconIndicator0Color),
        typeof(SolidColorBrush),
        typeof(AesthetixLedIndicatorIcon),
        new FrameworkPropertyMetadata(null)
    );

    public static readonly DependencyProperty IconIndicator60ColorProperty = DependencyProperty.Register(
        nameof(IconIndicator60Color),
        typeof(SolidColorBrush),
        typeof(AesthetixLedIndicatorIcon),
        new FrameworkPropertyMetadata(null)
    );

    public static readonly DependencyProperty IconIndicator120ColorProperty = DependencyProperty.Register(
        nameof(IconIndicator120Color),
        typeof(SolidColorBrush),
        typeof(AesthetixLedIndicatorIcon),
        new FrameworkPropertyMetadata(null)
    );

    public static readonly DependencyProperty IconIndicator180ColorProperty = DependencyProperty.Register(
        nameof(IconIndicator180Color),
        typeof(SolidColorBrush),
        typeof(AesthetixLedIndicatorIcon),
        new FrameworkPropertyMetadata(null)
    );

    public static readonly DependencyProperty IconIndicator240ColorProperty = DependencyProperty.Register(
        nameof(IconIndicator240Color),
        typeof(SolidColorBrush),
        typeof(AesthetixLedIndicatorIcon),
        new FrameworkPropertyMetadata(null)
    );

    public static readonly DependencyProperty IconIndicator300ColorProperty = DependencyProperty.Register(
        nameof(IconIndicator300Color),
        typeof(SolidColorBrush),
        typeof(AesthetixLedIndicatorIcon),
        new FrameworkPropertyMetadata(null)
    );

    #endregion
    
    #region Constructor

    /// <summary>
    /// InitializeComponent loads the compiled XAML, so named elements and bindings in the markup
    /// are only available after this call.
    /// </summary>
    public AesthetixLedIndicatorIcon()
    {
        InitializeComponent();
    }

    #endregion

    #region Properties

    public SolidColorBrush IconPrimaryColor
    {
        // The cast holds because WPF rejects any value that is not a SolidColorBrush (or null)
        // when it is stored in this property.
        get => (SolidColorBrush)GetValue(IconPrimaryColorProperty);
        set => SetValue(IconPrimaryColorProperty, value);
    }
    
    /// <summary>
    /// XAML setters and bindings call SetValue directly and skip these wrappers, so logic added to
    /// a getter or setter here would not run for values set from markup.
    /// </summary>
    public SolidColorBrush IconIndicator0Color
    {
        get => (SolidColorBrush)GetValue(IconIndicator0ColorProperty);
        set => SetValue(IconIndicator0ColorProperty, value);
    }

    public SolidColorBrush IconIndicator60Color
    {
        get => (SolidColorBrush)GetValue(IconIndicator60ColorProperty);
        set => SetValue(IconIndicator60ColorProperty, value);
    }
    
    public SolidColorBrush IconIndicator120Color
    {
        get => (SolidColorBrush)GetValue(IconIndicator120ColorProperty);
        set => SetValue(IconIndicator120ColorProperty, value);
    }
    
    public SolidColorBrush IconIndicator180Color
    {
        get => (SolidColorBrush)GetValue(IconIndicator180ColorProperty);
        set => SetValue(IconIndicator180ColorProperty, value);
    }
    
    public SolidColorBrush IconIndicator240Color
    {
        get => (SolidColorBrush)GetValue(IconIndicator240ColorProperty);
        set => SetValue(IconIndicator240ColorProperty, value);
    }
    
    public SolidColorBrush IconIndicator300Color
    {
        get => (SolidColorBrush)GetValue(IconIndicator300ColorProperty);
        set => SetValue(IconIndicator300ColorProperty, value);
    }

    #endregion
}
