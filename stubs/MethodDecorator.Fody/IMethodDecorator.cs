// Stand-in for MethodDecorator.Fody.Interfaces.IMethodDecorator: the calls a woven method makes on its
// decorator attribute. Nothing is woven here, so it is a plain interface.
using System.Reflection;

namespace MethodDecorator.Fody.Interfaces;

/// <summary>
/// A decorator around a method's execution.
/// </summary>
public interface IMethodDecorator
{
    /// <summary>Called first, with the instance, the method and its arguments.</summary>
    void Init(object? instance, MethodBase? method, object?[]? args);

    /// <summary>Called before the method body runs.</summary>
    void OnEntry();

    /// <summary>Called after the method body returned.</summary>
    void OnExit();

    /// <summary>Called when the method body threw.</summary>
    void OnException(Exception exception);
}
