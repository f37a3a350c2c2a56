using Jalsavo.DataVault.Entities.Base.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Data of a measurement component holding a value of any type.
/// </summary>
public record MeasurementData : IMeasurementData
{
    #region Properties

    /// <inheritdoc/>
    public string ClassType => GetType().Name;

    /// <inheritdoc/>
    public int Version { get; set; }

    /// <inheritdoc/>
    public object Value { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="MeasurementData"/>. The value travels serialised (<see cref="SerializedValue"/>
/// with its type name in <see cref="ValueType"/>); <see cref="IMeasurementData.Value"/> reads and writes through them.
/// </summary>
public record MeasurementDataGenericDto : IMeasurementData
{
    #region Fields

    /// <summary>
    /// Null members are left out, and enums are written as camelCase names: BarBaz becomes
    /// "barBaz".
    /// </summary>
    private static readonly JsonSerializerSettings _serializerSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        Converters = { new StringEnumConverter { NamingStrategy = new CamelCaseNamingStrategy() } }
    };

    #endregion

    #region Properties

    /// <inheritdoc/>
    public string ClassType => GetType().Name;

    /// <inheritdoc/>
    public int Version { get; set; }

    /// <summary>The full name of the value's type.</summary>
    public string ValueType { get; set; }

    /// <summary>The value, serialised by <see cref="TypeSerializationHelper"/>.</summary>
    public string SerializedValue { get; set; }

    /// <inheritdoc/>
    object IMeasurementData.Value
    {
        // Every read deserialises again, so changing a returned object never changes this DTO.
        get => TypeSerializationHelper.DeserializeValue(SerializedValue, ValueType);
        set
        {
            // A null value sets both properties to null. FullName has no assembly for the outer
            // type, so reading it back depends on the custom tables or Type.GetType.
            ValueType = value?.GetType().FullName;
            SerializedValue = TypeSerializationHelper.SerializeValue(value, _serializerSettings);
        }
    }

    #endregion
}

/// <summary>
/// Data of a component holding one value.
/// </summary>
public record SingleMeasurementData : MeasurementData;

/// <summary>
/// Generic (transport) form of <see cref="SingleMeasurementData"/>.
/// </summary>
public record SingleMeasurementDataGenericDto : MeasurementDataGenericDto;
