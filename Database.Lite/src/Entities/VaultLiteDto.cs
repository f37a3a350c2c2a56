using LiteDB;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.DataVault.Entities.Helpers;

namespace Database.Lite.Entities;

/// <summary>
/// Represents a Vault Lite Database Object from Database. 
/// A Vault is a Dynamic Collection of Objects used to represent the Database structure.
///
/// It contains a ObjectId as the Main Identifier and the Owner is a Serial Number of the BAM1 Device.
/// </summary>
public record VaultLiteDto : IdentifiableLiteDto, IVault
{
    private string _owner;
    private string _name;

    /// <summary>
    /// Sets or gets the Object Identifier of the Database
    /// </summary>
    public ObjectId ObjectId
    {
        // A new ObjectId is parsed from the stored string on every read, so an Identifier that is
        // not in ObjectId string form throws here. A null Identifier gives null.
        get => Identifier != null ? new ObjectId(Identifier) : null;
        // ToString gives the string form that the getter parses back, so a set followed by a get
        // round-trips.
        set => Identifier = value != null ? value.ToString() : null;
    }

    /// <summary>
    /// The Collection's Owner, usually a Serial Number of a BAM1 Device.
    /// </summary>
    [BsonField("owner")]
    public required string Owner
    {
        get => _owner;
        set => _owner = value;
    }

    /// <summary>
    /// The Name of the Vault. Can be null.
    /// </summary>
    [BsonField("name")]
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    /// <summary>
    /// Default empty constructor
    /// </summary>
    public VaultLiteDto() { }

    /// <summary>
    /// Builds the object from a generic DTO
    /// </summary>
    /// <param name="genericDto"></param>
    public VaultLiteDto(VaultGenericDto genericDto) =>
        RecordHelper.Apply(this, genericDto);
}
