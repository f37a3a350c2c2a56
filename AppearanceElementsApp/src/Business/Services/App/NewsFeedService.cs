/*
 * Lazily creates one shared instance that downloads a news feed and opens the link of a chosen
 * item. GetNewsFeed reads the feed asynchronously and returns its items as an array. OpenNewsFeed
 * checks the item's link, shows a warning box for a bad or disallowed link, and otherwise hands
 * the link to the shell, logging and reporting any failure.
 */
using SimpleFeedReader;
using System.Diagnostics;
using System.Windows;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.App;

public class NewsFeedService
{
    #region Singleton
    private static readonly object _lock = new ();

    private static NewsFeedService _instance;

    public static NewsFeedService Instance
    {
        get
        {
            lock(_lock)
            {
                // The first call creates the instance inside the lock, so concurrent first calls
                // still share one instance.
                return  _instance ?? (_instance = new NewsFeedService());
            }
        }
    }
    #endregion

    public async Task<FeedItem[]> GetNewsFeed()
    {
        var reader = new FeedReader();
        // Nothing here catches errors, so a failed download reaches the caller that awaits this
        // method.
        var feed = await reader.RetrieveFeedAsync(@"https://news.example/feed");
        return feed.ToArray();
    }

    public void OpenNewsFeed(FeedItem item)
    {
        // Ensure the Uri is not null or empty.
        if (string.IsNullOrWhiteSpace(item.Uri?.ToString()))
            return;

        // Validate and create a proper absolute URI.
        if (!Uri.TryCreate(item.Uri?.ToString(), UriKind.Absolute, out var safeUri)) 
        { 
            MessageBox.Show("The link is invalid or uses an unsupported scheme."
                            , "Invalid Link"
                            , MessageBoxButton.OK
                            , MessageBoxImage.Warning); return; 
        }
        
        // Only allow HTTP, HTTPS and mailto links.
        if (safeUri.Scheme != Uri.UriSchemeHttp && safeUri.Scheme != Uri.UriSchemeHttps && safeUri.Scheme != Uri.UriSchemeMailto) 
        { 
            // A link such as a file or ftp URI parses as absolute but is refused here.
            MessageBox.Show("The link is invalid or uses an unsupported scheme."
                            , "Invalid Link"
                            , MessageBoxButton.OK
                            , MessageBoxImage.Warning); return; 
        }

        // UseShellExecute makes the system pick the handler: a browser for http and https, a mail
        // client for mailto.
        try
        {
            // Open the URL in the system's default browser.
            Process.Start(new ProcessStartInfo(safeUri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Handle potential exceptions (e.g., no default browser).
            RLog.Error(ex, "Opening the news feed link {Uri} failed.", safeUri.AbsoluteUri);
            MessageBox.Show("Could not open the link: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
