/*
 * Tags a property with a database location id and name, plus an optional metadata flag and
 * container path, all exposed read-only to code that reads the attribute.
 */
using System;

namespace AppearanceElementsApp.Business.Attributes;

/// <summary>
/// Several may sit on one property, and overrides in derived classes do not inherit them.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
public sealed class DbInfo : Attribute
{
    private readonly string _dbLocationId;
    private readonly string _dbLocationName;
    private readonly bool _isMetaData;
    /// <summary>
    /// Null after the two-argument constructor, and an empty array when a params overload is given
    /// no path.
    /// </summary>
    private readonly string[] _hierarchicalContainers;

    public DbInfo(string dbLocationId, string dbLocationName)
    {
        _dbLocationId = dbLocationId;
        _dbLocationName = dbLocationName;
    }

    public DbInfo(string dbStringCode, string dbVarName, params string[] tablePath)
    {
        _dbLocationId = dbStringCode;
        _dbLocationName = dbVarName;
        _hierarchicalContainers = tablePath;
    }

    public DbInfo(string dbStringCode, string dbVarName, bool isMainTable, params string[] tablePath)
    {
        _dbLocationId = dbStringCode;
        _dbLocationName = dbVarName;
        // The isMainTable argument is what IsMetaData reports.
        _isMetaData = isMainTable;
        _hierarchicalContainers = tablePath;
    }

    public string DbLocationId => _dbLocationId;
    public string DbLocationName => _dbLocationName;
    public bool IsMetaData => _isMetaData;
    public string[] HierarchicalContainers => _hierarchicalContainers;

}
