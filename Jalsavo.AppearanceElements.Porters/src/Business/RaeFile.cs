using Jalsavo.AppearanceElements.Porters.Base.CBOR;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Porter.Business;
using PeterO.Cbor;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// The layout of an RAE file: a gzip stream of one CBOR map with a header (format, version, language, compression
/// level, whether files are included, creation time) and the list of measurements, each the dictionary form of its
/// generic DTO. An RAA file is a zip archive of RAE files.
/// </summary>
internal static class RaeFile
{
    #region Fields

    /// <summary>The format name written into every RAE file.</summary>
    public const string Format = "rae";

    /// <summary>The version of the layout written.</summary>
    public const int Version = 1;

    /// <summary>
    /// These names are the file's layout. Renaming one changes what is written, and files made
    /// before keep the old name.
    /// </summary>
    public const string FormatKey = "format";
    public const string VersionKey = "version";
    public const string LanguageKey = "language";
    public const string CompressionLevelKey = "compressionLevel";
    public const string IncludesFilesKey = "includesFiles";
    public const string HashAlgorithmKey = "hashAlgorithm";
    public const string CreatedKey = "created";
    public const string MeasurementsKey = "measurements";

    /// <summary>Writes and reads the header's enums by name.</summary>
    public static readonly CBORTypeMapper TypeMapper = new CBORTypeMapper()
        .AddConverter(typeof(ExportCompressionLevel), new CborEnumToStringConverter<ExportCompressionLevel>())
        .AddConverter(typeof(HashAlgorithms), new CborEnumToStringConverter<HashAlgorithms>());

    #endregion

    #region Methods

    /// <summary>Whether the bytes start as a gzip stream (an RAE file).</summary>
    public static bool IsGZip(byte[] data) => data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b;

    /// <summary>Whether the bytes start as a zip archive (an RAA file).</summary>
    public static bool IsZip(byte[] data) => data.Length > 4 && data[0] == (byte)'P' && data[1] == (byte)'K' && data[2] == 3 && data[3] == 4;

    /// <summary>Every component of a tree, the root first.</summary>
    public static IEnumerable<MeasurementComponentGenericDto> Flatten(MeasurementComponentGenericDto? component)
    {
        // A null tree yields nothing, so callers need no null check.
        if (component is null)
        {
            yield break;
        }

        // Depth-first pre-order: a parent always comes before its descendants.
        yield return component;
        // Null Components count as having no children.
        foreach (var child in component.Components ?? [])
        {
            // Each level of depth adds a nested iterator, so very deep trees cost more per item.
            foreach (var descendant in Flatten(child))
            {
                yield return descendant;
            }
        }
    }

    #endregion
}
