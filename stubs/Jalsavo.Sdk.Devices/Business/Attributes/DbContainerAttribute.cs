// Stand-in for Jalsavo.Sdk.Devices.Business.Attributes.DbContainerAttribute of the maker's device SDK: marks a result
// DTO property whose own properties carry DbInfo attributes.
namespace Jalsavo.Sdk.Devices.Business.Attributes;

/// <summary>
/// Marks a property holding an object whose properties are stored one by one (each with its own <see cref="DbInfo"/>).
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class DbContainerAttribute : Attribute;
