// Stand-in for Microsoft.Xaml.Behaviors' Interaction.Behaviors attached collection: behaviours listed on
// an element in XAML are attached to it, and detached when removed.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// The behaviours of one element.
/// </summary>
public sealed class BehaviorCollection : FreezableCollection<Behavior>
{
    private DependencyObject? _owner;

    public BehaviorCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    internal void Attach(DependencyObject owner)
    {
        _owner = owner;
        foreach (Behavior behavior in this)
        {
            behavior.Attach(owner);
        }
    }

    internal void Detach()
    {
        foreach (Behavior behavior in this)
        {
            behavior.Detach();
        }

        _owner = null;
    }

    protected override Freezable CreateInstanceCore() => new BehaviorCollection();

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (Behavior behavior in e.OldItems?.OfType<Behavior>() ?? [])
        {
            behavior.Detach();
        }

        if (_owner is not null)
        {
            foreach (Behavior behavior in e.NewItems?.OfType<Behavior>() ?? this)
            {
                behavior.Attach(_owner);
            }
        }
    }
}

/// <summary>
/// Holds the behaviours attached to elements.
/// </summary>
public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
        "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null, OnBehaviorsChanged));

    /// <summary>Returns the behaviours of <paramref name="obj"/>, creating the collection on first use.</summary>
    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
        {
            behaviors = new BehaviorCollection();
            obj.SetValue(BehaviorsProperty, behaviors);
        }

        return behaviors;
    }

    private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        (e.OldValue as BehaviorCollection)?.Detach();
        (e.NewValue as BehaviorCollection)?.Attach(obj);
    }
}
