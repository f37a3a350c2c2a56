// Stand-in for Jalsavo.Sdk.Devices.Business.Attributes.DbInfo of the maker's device SDK: marks a result DTO property
// with the place its value has in a stored measurement (component id and name, meta or not, containers).
namespace Jalsavo.Sdk.Devices.Business.Attributes;

/// <summary>
/// Where a result property is kept in a measurement: the component's source identifier (<see cref="DbLocationId"/>)
/// and name (<see cref="DbLocationName"/>), or, for meta data, the name of the <c>MeasurementMeta</c> property.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class DbInfo : Attribute
{
    #region Constructors

    /// <summary>Describes where a property is stored.</summary>
    /// <param name="dbLocationId">The source identifier of the component holding the value.</param>
    /// <param name="dbLocationName">The component's name, or the meta property's name for meta data.</param>
    /// <param name="isMetaData">True when the value belongs to the measurement's meta data.</param>
    /// <param name="hierarchicalContainers">The composite components the value sits in, outermost first.</param>
    public DbInfo(string dbLocationId, string dbLocationName, bool isMetaData, params string[] hierarchicalContainers)
    {
        DbLocationId = dbLocationId;
        DbLocationName = dbLocationName;
        IsMetaData = isMetaData;
        HierarchicalContainers = hierarchicalContainers;
    }

    #endregion

    #region Properties

    /// <summary>The source identifier of the component holding the value (for example "Dbl0006").</summary>
    public string DbLocationId { get; }

    /// <summary>The component's name (for example "glossValue"), or the meta property's name.</summary>
    public string DbLocationName { get; }

    /// <summary>True when the value belongs to the measurement's meta data.</summary>
    public bool IsMetaData { get; }

    /// <summary>The composite components the value sits in, outermost first.</summary>
    public string[] HierarchicalContainers { get; }

    #endregion
}
