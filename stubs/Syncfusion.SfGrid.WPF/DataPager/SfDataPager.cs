// Stand-in for Syncfusion.UI.Xaml.Controls.DataPager (SfDataPager, its paged source and OnDemandLoading):
// a pager that loads its pages on demand. Moving to a page that is not cached raises OnDemandLoading; the
// handler hands the page's items back through LoadDynamicItems, and PagedSource shows the current page. Its
// template (Themes/Generic.xaml) shows previous and next buttons around "page / page count".
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Data;

namespace Syncfusion.UI.Xaml.Controls.DataPager;

/// <summary>Asks for the items of a page: <see cref="PageSize"/> items from <see cref="StartIndex"/>.</summary>
public class OnDemandLoadingEventArgs(int startIndex, int pageSize) : EventArgs
{
    public int StartIndex { get; } = startIndex;

    public int PageSize { get; } = pageSize;
}

/// <summary>
/// The view of a pager: the cached items of its current page.
/// </summary>
public class PagedCollectionView : CollectionViewAdv
{
    #region Fields

    private readonly Dictionary<int, List<object>> _pages = new();
    private int _pageIndex;

    #endregion

    public PagedCollectionView() : base(null)
    {
    }

    /// <summary>Drops every cached page.</summary>
    public void ResetCache() => _pages.Clear();

    /// <summary>Drops the cached items of page <paramref name="pageIndex"/>.</summary>
    public void ResetCacheForPage(int pageIndex) => _pages.Remove(pageIndex);

    internal bool IsCached(int pageIndex) => _pages.ContainsKey(pageIndex);

    internal void SetPage(int pageIndex, IEnumerable items)
    {
        _pages[pageIndex] = items.Cast<object>().ToList();
        if (pageIndex == _pageIndex)
        {
            Refresh();
        }
    }

    internal void ShowPage(int pageIndex)
    {
        _pageIndex = pageIndex;
        Refresh();
    }

    protected override IEnumerable GetSourceItems() =>
        _pages?.TryGetValue(_pageIndex, out List<object>? items) == true ? items : Array.Empty<object>();
}

/// <summary>
/// A pager over items loaded page by page on demand.
/// </summary>
public class SfDataPager : Control
{
    #region Dependency properties

    public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register(
        nameof(PageIndex), typeof(int), typeof(SfDataPager), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPageIndexChanged));

    public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(
        nameof(PageSize), typeof(int), typeof(SfDataPager), new PropertyMetadata(10));

    public static readonly DependencyProperty PageCountProperty = DependencyProperty.Register(
        nameof(PageCount), typeof(int), typeof(SfDataPager), new PropertyMetadata(1, (d, _) => ((SfDataPager)d).ShowPageNumber()));

    #endregion

    #region Fields

    private Button? _previousButton;
    private Button? _nextButton;
    private TextBlock? _pageText;

    #endregion

    static SfDataPager()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SfDataPager), new FrameworkPropertyMetadata(typeof(SfDataPager)));
    }

    #region Events

    /// <summary>Raised when the pager moves to a page whose items are not cached.</summary>
    public event EventHandler<OnDemandLoadingEventArgs>? OnDemandLoading;

    #endregion

    #region Properties

    /// <summary>Gets the view of the current page, to bind a grid's ItemsSource to.</summary>
    public PagedCollectionView PagedSource { get; } = new();

    /// <summary>Gets or sets the current page (0-based; -1 before the first move).</summary>
    public int PageIndex
    {
        get => (int)GetValue(PageIndexProperty);
        set => SetValue(PageIndexProperty, value);
    }

    /// <summary>Gets or sets the number of items per page.</summary>
    public int PageSize
    {
        get => (int)GetValue(PageSizeProperty);
        set => SetValue(PageSizeProperty, value);
    }

    /// <summary>Gets or sets the number of pages the pager moves through.</summary>
    public int PageCount
    {
        get => (int)GetValue(PageCountProperty);
        set => SetValue(PageCountProperty, value);
    }

    #endregion

    #region Methods

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _previousButton = GetTemplateChild("PART_Previous") as Button;
        _nextButton = GetTemplateChild("PART_Next") as Button;
        _pageText = GetTemplateChild("PART_Page") as TextBlock;
        if (_previousButton is not null)
        {
            _previousButton.Click += (_, _) => PageIndex = Math.Max(PageIndex - 1, 0);
        }

        if (_nextButton is not null)
        {
            _nextButton.Click += (_, _) => PageIndex = Math.Min(PageIndex + 1, PageCount - 1);
        }

        ShowPageNumber();
    }

    /// <summary>Caches <paramref name="items"/> as the page starting at item <paramref name="startIndex"/>.</summary>
    public void LoadDynamicItems(int startIndex, IEnumerable items) => PagedSource.SetPage(startIndex / Math.Max(PageSize, 1), items);

    /// <summary>Moves to the first page, loading it when it is not cached.</summary>
    public void MoveToFirstPage()
    {
        if (PageIndex == 0)
        {
            ShowPage(0);
        }
        else
        {
            PageIndex = 0;
        }
    }

    private static void OnPageIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SfDataPager)d).ShowPage((int)e.NewValue);

    /// <summary>Shows "page / page count" and enables the buttons that lead to another page.</summary>
    private void ShowPageNumber()
    {
        if (_pageText is not null)
        {
            _pageText.Text = $"{PageIndex + 1} / {PageCount}";
        }

        if (_previousButton is not null && _nextButton is not null)
        {
            _previousButton.IsEnabled = PageIndex > 0;
            _nextButton.IsEnabled = PageIndex < PageCount - 1;
        }
    }

    private void ShowPage(int pageIndex)
    {
        ShowPageNumber();
        PagedSource.ShowPage(pageIndex);
        if (pageIndex >= 0 && !PagedSource.IsCached(pageIndex))
        {
            OnDemandLoading?.Invoke(this, new OnDemandLoadingEventArgs(pageIndex * PageSize, PageSize));
        }
    }

    #endregion
}
