using System;

namespace AppearanceElementsApp.Business.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
public sealed class DbInfo : Attribute
{
    private readonly string _dbLocationId;
    private readonly string _dbLocationName;
    private readonly bool _isMetaData;
    private readonly string[] _hierarchicalContainers;

    public DbInfo(string dbLocationId, string dbLocationName)
    {
        _dbLocationId = dbLocationId;
        _dbLocationName = dbLocationName;
    }

    public DbInfo(string dbLocationId, string dbLocationName, params string[] hierarchicalContainers)
    {
        _dbLocationId = dbLocationId;
        _dbLocationName = dbLocationName;
        _hierarchicalContainers = hierarchicalContainers;
    }

    public DbInfo(string dbLocationId, string dbLocationName, bool isMetaData, params string[] hierarchicalContainers)
    {
        _dbLocationId = dbLocationId;
        _dbLocationName = dbLocationName;
        _isMetaData = isMetaData;
        _hierarchicalContainers = hierarchicalContainers;
    }

    public string DbLocationId => _dbLocationId;
    public string DbLocationName => _dbLocationName;
    public bool IsMetaData => _isMetaData;
    public string[] HierarchicalContainers => _hierarchicalContainers;

}
