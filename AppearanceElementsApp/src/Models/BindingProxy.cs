/*
 * Freezable with one untyped Data dependency property, null by default; placed in resources, it
 * can hold a bound value for bindings that cannot reach the data context directly.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace AppearanceElementsApp.Models;

public class BindingProxy : Freezable
{
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    protected override Freezable CreateInstanceCore()
    {
        return new BindingProxy();
    }
}
