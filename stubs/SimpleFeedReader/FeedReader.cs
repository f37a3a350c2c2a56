// Stand-in for SimpleFeedReader's FeedReader and FeedItem: reads an RSS or Atom feed (through
// CodeHollow.FeedReader) into plain items with title, summary, link and date.
using CodeHollowReader = CodeHollow.FeedReader.FeedReader;

namespace SimpleFeedReader;

/// <summary>
/// One item of a feed.
/// </summary>
public class FeedItem
{
    public string? Title { get; set; }

    public string? Summary { get; set; }

    /// <summary>Gets or sets the item's link.</summary>
    public Uri? Uri { get; set; }

    public DateTimeOffset PublishDate { get; set; }
}

/// <summary>
/// Reads feeds.
/// </summary>
public class FeedReader
{
    /// <summary>Downloads the feed at <paramref name="uri"/> and returns its items.</summary>
    public async Task<IEnumerable<FeedItem>> RetrieveFeedAsync(string uri)
    {
        CodeHollow.FeedReader.Feed feed = await CodeHollowReader.ReadAsync(uri);
        return feed.Items.Select(item => new FeedItem
        {
            Title = item.Title,
            Summary = item.Description,
            Uri = Uri.TryCreate(item.Link, UriKind.Absolute, out Uri? link) ? link : null,
            PublishDate = item.PublishingDate is { } date ? new DateTimeOffset(date) : DateTimeOffset.MinValue
        }).ToList();
    }
}
