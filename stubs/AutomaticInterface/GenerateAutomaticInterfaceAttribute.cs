// Stand-in for AutomaticInterface's GenerateAutomaticInterfaceAttribute. The real package is a source
// generator that writes an interface from a class's public members; it is not served, so the interfaces
// are written by hand beside their classes and this attribute only marks them.
namespace AutomaticInterface;

/// <summary>
/// Marks a class whose interface would be generated from its public members.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class GenerateAutomaticInterfaceAttribute : Attribute
{
}
