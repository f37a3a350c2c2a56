// Stand-in for Microsoft.Xaml.Behaviors' Behavior and Behavior<T>: an object attached to one element that
// hooks its events in OnAttached and unhooks them in OnDetaching. Freezable, so bindings on it resolve in
// the element's context.
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// A behaviour attached to one element.
/// </summary>
public abstract class Behavior : Animatable
{
    private readonly Type _associatedType;

    protected Behavior(Type associatedType)
    {
        _associatedType = associatedType;
    }

    /// <summary>Gets the element the behaviour is attached to, or null.</summary>
    protected DependencyObject? AttachedObject { get; private set; }

    /// <summary>Attaches the behaviour to <paramref name="dependencyObject"/>.</summary>
    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(AttachedObject, dependencyObject))
        {
            return;
        }

        if (AttachedObject is not null)
        {
            throw new InvalidOperationException("The behavior is already attached to another element.");
        }

        if (!_associatedType.IsInstanceOfType(dependencyObject))
        {
            throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}.");
        }

        // Unlike the library's Behavior, this stub skips WritePreamble, so a frozen behaviour is
        // attached here instead of throwing InvalidOperationException.
        AttachedObject = dependencyObject;
        OnAttached();
    }

    /// <summary>Detaches the behaviour from its element.</summary>
    public void Detach()
    {
        if (AttachedObject is null)
        {
            return;
        }

        OnDetaching();
        AttachedObject = null;
    }

    /// <summary>Called after the behaviour is attached; hook the element's events here.</summary>
    protected virtual void OnAttached()
    {
        // The base behaviour hooks nothing.
    }

    /// <summary>Called before the behaviour is detached; unhook the element's events here.</summary>
    protected virtual void OnDetaching()
    {
        // The base behaviour hooked nothing.
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
}

/// <summary>
/// A behaviour attached to an element of type <typeparamref name="T"/>.
/// </summary>
public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected Behavior() : base(typeof(T))
    {
    }

    /// <summary>Gets the element the behaviour is attached to.</summary>
    protected T AssociatedObject => (T)AttachedObject!;
}
