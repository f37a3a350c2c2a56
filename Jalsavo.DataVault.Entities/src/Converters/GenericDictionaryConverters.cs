/*
 * Converts measurement DTOs into nested Dictionary<string, object> trees and reads such trees back
 * into typed objects, both by reflection over public properties. The writing side walks each
 * property, recursing into nested objects and lists, turns enums, dates and time spans into
 * strings, and tags measurement data with a "class" entry holding its runtime type name.
 * FromDictionary creates the target type, fills each writable property from its key, and uses the
 * "class" and "type" entries to choose concrete types. The string forms written by one side are
 * the ones the other parses, so the two sides must change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;

namespace Jalsavo.DataVault.Entities.Converters;

// This class will contain some general Converters from generics to standard dictionaries and back. For delving into nested structures.
public static class GenericDictionaryConverters
{
    private static readonly JsonSerializerSettings _serializerSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Include,
        Converters = { new StringEnumConverter { NamingStrategy = new CamelCaseNamingStrategy() } }
    };

    public static Dictionary<string, object> ToDictionary(this MeasurementComponentGenericDto dto)
    {
        return ToDictionaryFromObject(dto);
    }

    public static Dictionary<string, object> ToDictionary(this MeasurementComponentMetaTupleGenericDto dto)
    {
        return ToDictionaryFromObject(dto);
    }

    /// <summary>
    /// Returns null for a null object; otherwise one entry per public property, keyed by the name
    /// passed through ToLowerCamelCase, so a null property still yields its key with a null value.
    /// </summary>
    private static Dictionary<string, object> ToDictionaryFromObject(object dto)
    {
        if (dto == null) return null;

        var dict = new Dictionary<string, object>();
        var properties = dto.GetType().GetProperties();

        foreach (var property in properties)
        {
            var value = property.GetValue(dto);
            var propertyType = property.PropertyType;
            var key = property.Name.ToLowerCamelCase();

            if (value == null)
            {
                dict[key] = null!;
            }
            else if (propertyType != null && propertyType.IsArray && !propertyType.IsGenericType)
            {
                // The array test uses the declared property type, so an array held in a non-array
                // property falls to the switch below, where the runtime value decides; declared
                // arrays are stored as the same array object, unconverted.
                dict[key] = value;
            }
            else switch (value)
                {
                    // Case order matters: a value that is both a list and measurement data is
                    // handled as a list.
                    case Enum e:
                        dict[key] = e.ToString().ToLowerCamelCase();
                        break;
                    case IList list:
                        var items = new List<object>();
                        foreach (var item in list)
                        {
                            // An element that is itself a list becomes a list of dictionaries,
                            // giving the two-level shape that FromDictionary rebuilds for
                            // list-of-list members.
                            if (item is IList nestedList) // Handle List<List<MeasurementComponentGenericDto>>
                            {
                                items.Add(nestedList.Cast<object>()
                                    .Select(ToDictionaryFromObject)
                                    .ToList());
                            }
                            else
                            {
                                items.Add(ToDictionaryFromObject(item));
                            }
                        }
                        dict[key] = items;
                        break;
                    case IMeasurementData m:
                    {
                        var mDict = ToDictionaryFromObject(m);
                        // The runtime type's simple name is recorded, e.g. data of a class named X
                        // gets "class" = "X", which FromDictionary looks up to pick the concrete
                        // type to create.
                        mDict["class"] = value.GetType().Name;
                        dict[key] = mDict;
                        break;
                    }
                    case DateTimeOffset offset:
                        // Both date kinds are stored as UTC round-trip ("o") strings, so the
                        // original offset is not kept; FromDictionary parses them back as UTC.
                        dict[key] = offset.ToUniversalTime().ToString("o");
                        break;
                    case DateTime time:
                        dict[key] = time.ToUniversalTime().ToString("o");
                        break;
                    case TimeSpan time:
                        // Constant ("c") format, e.g. one hour thirty minutes becomes "01:30:00",
                        // which TimeSpan.Parse reads back.
                        dict[key] = time.ToString("c");
                        break;
                    default:
                        // Primitives and strings are stored as they are; any other object becomes
                        // a nested dictionary by recursion.
                        dict[key] = (!value.GetType().IsPrimitive && value is not string)
                            ? ToDictionaryFromObject(value)
                            : value;
                        break;
                }
        }
        return dict;
    }

    /// <summary>
    /// Builds targetType through its public parameterless constructor and fills it from dict; keys
    /// that are missing or hold null leave the property at its default.
    /// </summary>
    public static object? FromDictionary(Dictionary<string, object>? dict, Type? targetType)
    {
        if (dict == null || targetType == null) return null;

        // Interface-typed members (metadata, source, environment) are read into their generic DTOs.
        targetType = GenericDtoTypeOf(targetType);

        var obj = Activator.CreateInstance(targetType);
        var properties = targetType.GetProperties();

        // Handle polymorphic type discriminator
        if (obj is MeasurementComponentGenericDto measurement &&
            dict.TryGetValue("type", out var typeValue))
        {
            if (typeValue is string typeStr && Enum.Parse(typeof(MeasurementTypes), typeStr.ToUpperCamelCase())
                    is MeasurementTypes type)
            {
                measurement.Type = type;
            }
        }

        foreach (var property in properties)
        {
            // The exact property name is tried before its ToLowerCamelCase form, so dictionaries
            // keyed either way are accepted.
            var key = dict.ContainsKey(property.Name)
                ? property.Name
                : property.Name.ToLowerCamelCase();

            if (!dict.TryGetValue(key, out var value))
                continue;

            if (value == null) continue;

            // Computed members (the data's class type) are not read back.
            if (!property.CanWrite) continue;

            // Nullable<T> members are matched on T, so an int? property goes through the same
            // branches as int.
            var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

            // Arrays of plain values (tags) come back as lists.
            if (propertyType.IsArray && value is List<object> items)
            {
                var typedArray = Array.CreateInstance(propertyType.GetElementType()!, items.Count);
                for (var i = 0; i < items.Count; i++)
                    typedArray.SetValue(Convert.ChangeType(items[i], propertyType.GetElementType()!), i);
                value = typedArray;
            }

            if (propertyType is { IsArray: true, IsGenericType: false })
            {
                property.SetValue(obj, value);
            }
            else if (propertyType.IsArray)
            {
                if (value is IList<object> valueList && propertyType.GetElementType() is { } elType)
                {
                    var array = Array.CreateInstance(elType, valueList.Count);
                    for (var i = 0; i < valueList.Count; i++)
                    {
                        array.SetValue(FromDictionary(valueList[i] as Dictionary<string, object>, elType), i);
                    }
                    property.SetValue(obj, array);
                }
            }

            else if (typeof(IList).IsAssignableFrom(propertyType))
            {
                var elementType = propertyType.IsGenericType
                    ? propertyType.GetGenericArguments()[0]
                    : propertyType.GetElementType();

                var list = (IList?)Activator.CreateInstance(propertyType);

                // The value must be a List<object>; any other type makes this cast throw.
                foreach (var item in (List<object>)value)
                {
                    // A list item for a list-of-lists member is rebuilt into an inner list of the
                    // inner element type, mirroring the nested shape the writing side produces.
                    if (item is List<object> innerItems && elementType != null && typeof(IList).IsAssignableFrom(elementType))
                    {
                        var innerList = (IList?)Activator.CreateInstance(elementType);
                        var innerType = elementType.IsGenericType
                            ? elementType.GetGenericArguments()[0]
                            : elementType.GetElementType();
                        foreach (var inner in innerItems)
                            innerList?.Add(FromDictionary(inner as Dictionary<string, object>, innerType));
                        list?.Add(innerList);
                    }
                    else
                    {
                        list?.Add(FromDictionary(item as Dictionary<string, object>, elementType));
                    }
                }

                property.SetValue(obj, list);
            }

            else if (typeof(IMeasurementData).IsAssignableFrom(propertyType))
            {
                var dataDict = value as Dictionary<string, object>;
                var typeDiscriminator = dataDict != null && dataDict.TryGetValue("class", out var typeObj)
                    ? typeObj.ToString()
                    : null;

                // Takes the first type in the assembly of MeasurementComponentGenericDto whose
                // simple name equals the "class" entry; with no entry or no match, specificType is
                // null and the property is set to null.
                var specificType = typeof(MeasurementComponentGenericDto).Assembly.GetTypes()
                    .FirstOrDefault(dType => dType.Name == typeDiscriminator);

                var measurementData = FromDictionary(dataDict, specificType);
                property.SetValue(obj, measurementData);
            }

            else if (propertyType.IsEnum)
            {
                property.SetValue(obj, Enum.Parse(propertyType, value.ToString().ToUpperCamelCase()));
            }

            else if (propertyType == typeof(DateTimeOffset) || propertyType == typeof(DateTimeOffset?))
            {
                property.SetValue(obj, DateTimeOffset.Parse(value.ToString()).ToUniversalTime());
            }
            else if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
            {
                property.SetValue(obj, DateTime.Parse(value.ToString()).ToUniversalTime());
            }
            else if (propertyType == typeof(TimeSpan) || propertyType == typeof(TimeSpan?))
            {
                property.SetValue(obj, TimeSpan.Parse(value.ToString()));
            }

            else if (propertyType == typeof(object) && value is not Dictionary<string, object>)
            {
                // An object-typed member holding a plain value takes it unchanged; a dictionary
                // value goes to the nested-object branch below instead.
                property.SetValue(obj, value);
            }
            else if (!propertyType.IsPrimitive && propertyType != typeof(string))
            {
                var nestedObj = FromDictionary(value as Dictionary<string, object>, propertyType);
                property.SetValue(obj, nestedObj);
            }

            else
            {
                try
                {
                    // Convert.ChangeType bridges numeric widths, e.g. an Int64 5 into an int
                    // property gives 5; a failed cast is rethrown naming the property and both
                    // types, while an out-of-range value throws OverflowException unwrapped.
                    var changedType = Convert.ChangeType(value, propertyType);
                    property.SetValue(obj, changedType);
                }
                catch (InvalidCastException)
                {
                    throw new InvalidCastException(
                        $"Cannot convert value '{value}' of type '{value.GetType()}' to property '{property.Name}' of type '{propertyType}'.");
                }

                property.SetValue(obj, Convert.ChangeType(value, propertyType));
            }
        }

        return obj;
    }

    /// <summary>
    /// The generic DTO type to read an interface-typed member into: <see cref="MeasurementSourceGenericDto"/> for a
    /// source, <see cref="MetadataGenericDto{TComponent}"/> for metadata and the component DTO for an environment.
    /// Other types are returned as they are.
    /// </summary>
    private static Type GenericDtoTypeOf(Type type)
    {
        if (!type.IsInterface) return type;
        if (type == typeof(IMeasurementSource)) return typeof(MeasurementSourceGenericDto);
        if (!type.IsGenericType) return type;

        var definition = type.GetGenericTypeDefinition();
        // The interface's type arguments carry over, e.g. IMetadata<T> becomes
        // MetadataGenericDto<T>.
        if (definition == typeof(IMetadata<>)) return typeof(MetadataGenericDto<>).MakeGenericType(type.GetGenericArguments());
        return definition == typeof(IMeasurementComponent<>) ? type.GetGenericArguments()[0] : type;
    }
}
