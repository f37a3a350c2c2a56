using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Author and creation time of a file.
/// </summary>
public record FileMetadata
{
    #region Properties

    /// <summary>Who made the file.</summary>
    public string Author { get; set; }

    /// <summary>When the file was made.</summary>
    public DateTimeOffset? Created { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="FileMetadata"/>.
/// </summary>
public record FileMetadataGenericDto
{
    #region Properties

    /// <inheritdoc cref="FileMetadata.Author"/>
    public string Author { get; set; }

    /// <inheritdoc cref="FileMetadata.Created"/>
    public DateTimeOffset? Created { get; set; }

    #endregion
}

/// <summary>
/// Data of a component that refers to a file kept in the vault's file storage.
/// </summary>
public record FileReferenceData : MeasurementData
{
    #region Properties

    /// <summary>The identifier of the file in the file storage.</summary>
    public string FileIdentifier { get; set; }

    /// <summary>The name of the file.</summary>
    public string Filename { get; set; }

    /// <summary>The MIME type of the file.</summary>
    public string MimeType { get; set; }

    /// <summary>The hash of the file's bytes.</summary>
    public HashData HashData { get; set; }

    /// <summary>Author and creation time.</summary>
    public FileMetadata Metadata { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="FileReferenceData"/>.
/// </summary>
public record FileReferenceDataGenericDto : MeasurementDataGenericDto
{
    #region Properties

    /// <inheritdoc cref="FileReferenceData.FileIdentifier"/>
    public string FileIdentifier { get; set; }

    /// <inheritdoc cref="FileReferenceData.Filename"/>
    public string Filename { get; set; }

    /// <inheritdoc cref="FileReferenceData.MimeType"/>
    public string MimeType { get; set; }

    /// <inheritdoc cref="FileReferenceData.HashData"/>
    public HashDataGenericDto HashData { get; set; }

    /// <inheritdoc cref="FileReferenceData.Metadata"/>
    public FileMetadataGenericDto Metadata { get; set; }

    #endregion
}

/// <summary>
/// Data of a component that holds a file's bytes in memory.
/// </summary>
public record FileBinaryData : FileReferenceData
{
    #region Properties

    /// <summary>The bytes of the file.</summary>
    public byte[] BinaryData { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="FileBinaryData"/>.
/// </summary>
public record FileBinaryDataGenericDto : FileReferenceDataGenericDto
{
    #region Properties

    /// <inheritdoc cref="FileBinaryData.BinaryData"/>
    public byte[] BinaryData { get; set; }

    #endregion
}
