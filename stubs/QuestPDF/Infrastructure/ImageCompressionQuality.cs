// Stand-in for QuestPDF.Infrastructure.ImageCompressionQuality of the QuestPDF library.
namespace QuestPDF.Infrastructure;

/// <summary>The quality an image is asked to be stored at. This stand-in embeds images as they are given.</summary>
public enum ImageCompressionQuality
{
    /// <summary>High quality, larger files.</summary>
    High,

    /// <summary>Medium quality.</summary>
    Medium,

    /// <summary>Low quality, smaller files.</summary>
    Low
}
