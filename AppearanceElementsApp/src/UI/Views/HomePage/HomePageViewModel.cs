using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AppearanceElementsApp.Base.Aspects;
using System.Windows;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.UI.Views.DataCollectionPage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using SimpleFeedReader;

namespace AppearanceElementsApp.UI.Views.HomePage;

/// <summary>
/// The view model for the <see cref="HomePageView"/>.
/// </summary>
public partial class HomePageViewModel : ObservableObject
{
    /// <summary>
    /// Gets or sets a friendly update message for the user shown on the home page.
    /// </summary>
    [ObservableProperty]
    private string? _updateText;

    /// <summary>
    /// Gets or sets the collection of news articles to display from the configured RSS feed.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<FeedItem> _newsFeed = [];

    /// <summary>
    /// Gets or sets the news feed item the user has selected.
    /// </summary>
    [ObservableProperty]
    private FeedItem? _selectedNewsFeedItem;

    /// <summary>
    /// Initializes a new instance of the <see cref="HomePageViewModel"/> class.
    /// </summary>
    public HomePageViewModel()
    {
        // Runs without being awaited. The constructor returns before the feed arrives, and
        // failures are only logged.
        AsyncHelper.RunAndForget(GetNewsFeed());
        // Uses the result of the last check already made; no new check starts here.
        ShowUpdateText(AppService.Instance.LastVersionInformation);
    }

    /// <summary>
    /// Navigates to the data collection page.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void NavigateToDataCollectionPage()
    {
        NavigationService.Instance.NavigateToMain<DataCollectionPageViewModel>();
    }

    /// <summary>
    /// Opens the URL of the given news feed item in the default browser.
    /// </summary>
    /// <param name="item">The news feed item to open.</param>
    [RelayCommand]
    [LogCommand]
    private void OpenNewsUrl(FeedItem item)
    {
        NewsFeedService.Instance.OpenNewsFeed(item);
    }

    private async Task GetNewsFeed()
    {
        try
        {
            FeedItem[] items = await NewsFeedService.Instance.GetNewsFeed();

            // The continuation after the await may run off the UI thread, and the bound collection
            // must be changed on it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                NewsFeed.Clear();
                foreach (FeedItem item in items)
                {
                    NewsFeed.Add(item);
                }
            });
        }
        catch (Exception ex)
        {
            // The news feed is non-critical; a failed fetch must not disturb the home page.
            RLog.Warning(ex, "Loading the news feed failed.");
        }
    }
}
