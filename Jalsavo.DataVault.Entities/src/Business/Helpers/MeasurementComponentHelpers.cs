using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.DataVault.Entities.Business.Helpers;

/// <summary>
/// Helpers on measurement component trees.
/// </summary>
public static class MeasurementComponentHelpers
{
    /// <summary>
    /// Copies a component tree without the files' bytes: every <see cref="FileBinaryData"/> becomes the
    /// <see cref="FileReferenceData"/> it stands for, as a measurement loaded without its files has it.
    /// The given tree is left as it is.
    /// </summary>
    /// <param name="component">The tree to copy.</param>
    /// <returns>The copy, or null for null.</returns>
    public static MeasurementComponent CloneWithoutFiles(MeasurementComponent component)
    {
        if (component == null)
        {
            return null;
        }

        // "with" copies shallowly. Metadata, Source, HashData and any non-file Data stay shared
        // with the original; only the Components list and the file nodes are new. A file node's
        // Value is not carried over.
        return component with
        {
            Data = component.Data is FileBinaryData binaryData ? new FileReferenceData
            {
                Version = binaryData.Version,
                FileIdentifier = binaryData.FileIdentifier,
                Filename = binaryData.Filename,
                MimeType = binaryData.MimeType,
                HashData = binaryData.HashData,
                Metadata = binaryData.Metadata
            } : component.Data,
            Components = component.Components?.Select(CloneWithoutFiles).ToList()
        };
    }
}
