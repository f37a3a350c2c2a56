// Part of the stand-in for the maker's device SDK: the conversion the TAMS, ID and Aesthetix result converters share.
// Every DTO property with a DbInfo becomes one component of the measurement (values as single components, byte arrays
// as files, lists of byte arrays as file collections, height maps as JSON files) inside composites named after its
// hierarchical containers; meta properties go to the MeasurementMeta property named by DbLocationName.
using System.Reflection;
using System.Text;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.Sdk.Devices.Business.Attributes;
using Jalsavo.Sdk.Devices.Business.Models;
using Jalsavo.Sdk.Devices.Models.Base;
using Newtonsoft.Json;

namespace Jalsavo.Sdk.Devices.Business.Converters;

/// <summary>Converts between a measurement and a result DTO through the DTO's <see cref="DbInfo"/> attributes.</summary>
/// <typeparam name="TDto">The result DTO.</typeparam>
public abstract class MeasurementComponentResultConverter<TDto> : IMeasurementResultConverter<TDto>
    where TDto : CompositeResultDtoBase, new()
{
    #region Fields

    private static readonly IReadOnlyList<DbProperty> _properties = CollectProperties(typeof(TDto), []);

    private readonly string _defaultImageMimeType;

    #endregion

    #region Constructors

    /// <summary>Makes a converter.</summary>
    /// <param name="defaultImageMimeType">The MIME type given to image bytes whose format is not recognised.</param>
    protected MeasurementComponentResultConverter(string defaultImageMimeType)
    {
        _defaultImageMimeType = defaultImageMimeType;
    }

    #endregion

    #region IMeasurementResultConverter

    /// <inheritdoc/>
    public TDto? ConvertToResult(MeasurementMeta meta, MeasurementComponent component, bool asDeepCopy = true)
    {
        var result = new TDto();
        var metaRead = PopulateResultFromMeasurementMeta(meta, result);
        var componentsRead = PopulateResultFromMeasurementComponents(component, result, false, asDeepCopy);
        return metaRead && componentsRead ? result : null;
    }

    /// <inheritdoc/>
    public void ConvertToResult(MeasurementMeta meta, MeasurementComponent component, TDto resultIn)
    {
        PopulateResultFromMeasurementMeta(meta, resultIn);
        PopulateResultFromMeasurementComponents(component, resultIn);
    }

    /// <inheritdoc/>
    public MeasurementMeta ConvertToMeasurementMeta(TDto result)
    {
        var meta = new MeasurementMeta { SourceTimestamp = result.DateCreated.ToUniversalTime() };
        foreach (var property in _properties.Where(p => p.Info.IsMetaData))
        {
            var metaProperty = typeof(MeasurementMeta).GetProperty(property.Info.DbLocationName);
            var value = property.GetValue(result);
            if (metaProperty is not null && value is not null &&
                ValueCoercion.TryCoerce(value, metaProperty.PropertyType, out var converted))
            {
                metaProperty.SetValue(meta, converted);
            }
        }

        return meta;
    }

    /// <inheritdoc/>
    public MeasurementComponent ConvertToMeasurementComponent(TDto result)
    {
        var root = new MeasurementComponent
        {
            Type = MeasurementTypes.Composite,
            SourceIdentifier = result.SourceId,
            SourceTimestamp = result.DateCreated.ToUniversalTime(),
            Components = []
        };

        foreach (var property in _properties)
        {
            var value = property.GetValue(result);
            if (value is null)
            {
                continue;
            }

            var parent = root;
            foreach (var container in property.Info.HierarchicalContainers)
            {
                var existing = parent.Components.FirstOrDefault(c => c.Type == MeasurementTypes.Composite && c.Name == container);
                if (existing is null)
                {
                    existing = new MeasurementComponent { Type = MeasurementTypes.Composite, Name = container, Components = [] };
                    parent.Components.Add(existing);
                }

                parent = existing;
            }

            parent.Components.Add(CreateValueComponent(property.Info, value));
        }

        return root;
    }

    /// <inheritdoc/>
    public bool PopulateResultFromMeasurementComponents(MeasurementComponent measurementComponent, TDto result,
        bool includingMeta = false, bool includeFiles = true)
    {
        if (measurementComponent?.Components is null)
        {
            return false;
        }

        foreach (var leaf in GetLeaves(measurementComponent))
        {
            var property = _properties.FirstOrDefault(p => p.Info.DbLocationId == leaf.SourceIdentifier);
            if (property is null || (property.Info.IsMetaData && !includingMeta))
            {
                continue;
            }

            if (TryReadValue(leaf, property.Type, includeFiles, out var value) &&
                ValueCoercion.TryCoerce(value, property.Type, out var converted))
            {
                property.SetValue(result, converted);
            }
        }

        return true;
    }

    #endregion

    #region Private methods

    private static bool PopulateResultFromMeasurementMeta(MeasurementMeta meta, TDto result)
    {
        if (meta is null)
        {
            return false;
        }

        foreach (var property in _properties.Where(p => p.Info.IsMetaData))
        {
            var value = typeof(MeasurementMeta).GetProperty(property.Info.DbLocationName)?.GetValue(meta);
            if (value is not null && ValueCoercion.TryCoerce(value, property.Type, out var converted))
            {
                property.SetValue(result, converted);
            }
        }

        return true;
    }

    private MeasurementComponent CreateValueComponent(DbInfo info, object value)
    {
        var component = new MeasurementComponent { SourceIdentifier = info.DbLocationId, Name = info.DbLocationName };
        switch (value)
        {
            case byte[] bytes:
                component.Type = MeasurementTypes.File;
                component.Data = CreateFile(info.DbLocationName, bytes, GetMimeType(bytes));
                break;
            case IEnumerable<byte[]> files:
                component.Type = MeasurementTypes.FileCollection;
                component.Components = files.Where(f => f is not null).Select((bytes, index) => new MeasurementComponent
                {
                    Type = MeasurementTypes.File,
                    Data = CreateFile($"{info.DbLocationName}_{index}", bytes, GetMimeType(bytes))
                }).ToList();
                break;
            case _3DPlotData plotData:
                component.Type = MeasurementTypes.File;
                component.Data = CreateFile(info.DbLocationName,
                    Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(plotData)), "application/json");
                break;
            default:
                component.Type = MeasurementTypes.Single;
                component.Data = new SingleMeasurementData { Value = value };
                break;
        }

        return component;
    }

    private static FileBinaryData CreateFile(string name, byte[] bytes, string mimeType) => new()
    {
        Filename = name,
        BinaryData = bytes,
        MimeType = mimeType,
        Metadata = new FileMetadata { Created = DateTimeOffset.UtcNow }
    };

    private string GetMimeType(byte[] bytes) => bytes switch
    {
        [0x89, 0x50, 0x4E, 0x47, ..] => "image/png",
        [0xFF, 0xD8, ..] => "image/jpeg",
        [(byte)'B', (byte)'M', ..] => "image/bmp",
        _ => _defaultImageMimeType
    };

    private static bool TryReadValue(MeasurementComponent leaf, Type targetType, bool includeFiles, out object? value)
    {
        value = null;
        switch (leaf.Data)
        {
            case FileBinaryData file when includeFiles:
                value = targetType == typeof(byte[])
                    ? file.BinaryData
                    : JsonConvert.DeserializeObject(Encoding.UTF8.GetString(file.BinaryData ?? []), targetType);
                return value is not null;
            case FileReferenceData:
                return false;
            case null when leaf.Type == MeasurementTypes.FileCollection && includeFiles:
                value = (leaf.Components ?? []).Select(c => c.Data).OfType<FileBinaryData>().Select(f => f.BinaryData).ToList();
                return true;
            case null:
                return false;
            default:
                value = leaf.Data.Value;
                return leaf.Type != MeasurementTypes.FileCollection;
        }
    }

    private static IEnumerable<MeasurementComponent> GetLeaves(MeasurementComponent parent)
    {
        foreach (var component in parent.Components ?? [])
        {
            if (component.Type is MeasurementTypes.Composite or MeasurementTypes.Measurement)
            {
                foreach (var leaf in GetLeaves(component))
                {
                    yield return leaf;
                }
            }
            else
            {
                yield return component;
            }
        }
    }

    private static List<DbProperty> CollectProperties(Type type, PropertyInfo[] parents)
    {
        var properties = new List<DbProperty>();
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (property.GetCustomAttribute<DbInfo>() is { } info)
            {
                properties.Add(new DbProperty([.. parents, property], info));
            }
            else if (property.GetCustomAttribute<DbContainerAttribute>() is not null)
            {
                properties.AddRange(CollectProperties(property.PropertyType, [.. parents, property]));
            }
        }

        return properties;
    }

    #endregion

    #region Nested types

    /// <summary>A DTO property with its <see cref="DbInfo"/>, reached through its containers.</summary>
    private sealed record DbProperty(PropertyInfo[] Path, DbInfo Info)
    {
        public Type Type => Path[^1].PropertyType;

        public object? GetValue(object root)
        {
            object? current = root;
            foreach (var property in Path)
            {
                current = current is null ? null : property.GetValue(current);
            }

            return current;
        }

        public void SetValue(object root, object? value)
        {
            var current = root;
            foreach (var container in Path[..^1])
            {
                var child = container.GetValue(current);
                if (child is null)
                {
                    child = Activator.CreateInstance(container.PropertyType)!;
                    container.SetValue(current, child);
                }

                current = child;
            }

            Path[^1].SetValue(current, value);
        }
    }

    #endregion
}
