/*
 * A WPF pager control splits DataLength items into pages of MeasurementPageSize and shows a
 * sliding window of at most ButtonLimit numbered PagerLink entries. Changing DataLength recomputes
 * MeasurementPageCount and rebuilds the window. The click handlers rebuild the window through
 * UpdatePageButtons when the target page is not in it, then set CurrentPage to that link.
 * CurrentPageButtonsOffset, MeasurementPageCount and MeasurementPages are the shared state behind
 * every rebuild. The plain properties raise PropertyChanged for XAML bindings, while three
 * dependency properties take values from the host.
 */
using AppearanceElementsApp.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls
{
    /// <summary>
    /// Interaction logic for CustomDataPager.xaml
    /// </summary>
    public partial class CustomDataPager : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered without a change callback, so setting it starts no recalculation here.
        /// </summary>
        public static readonly DependencyProperty CurrentPageIndexProperty = DependencyProperty
            .Register("CurrentPageIndex", typeof(int), typeof(CustomDataPager), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Maximum number of page links in the window, default 10. It has no callback, so a new
        /// value only shows at the next UpdatePageButtons call.
        /// </summary>
        public static readonly DependencyProperty ButtonLimitProperty = DependencyProperty
            .Register("ButtonLimit", typeof(int), typeof(CustomDataPager), new FrameworkPropertyMetadata(10));

        /// <summary>
        /// Total item count. Its callback is the only automatic path that recomputes the page count
        /// and rebuilds the links.
        /// </summary>
        public static readonly DependencyProperty DataLengthProperty = DependencyProperty
            .Register("DataLength", typeof(int), typeof(CustomDataPager), new FrameworkPropertyMetadata(0, OnDataLengthPropertyChanged));

        /// <summary>
        /// Starts at 1 to match the single seeded link until DataLength first changes.
        /// </summary>
        private int _measurementPageCount = 1;
        /// <summary>
        /// Index of the first page in the visible window. UpdatePageButtons shows indexes from this
        /// value to this value plus ButtonLimit minus one.
        /// </summary>
        private int _currentPageButtonsOffset = 0;
        /// <summary>
        /// Seeded with page "1" at index 0, so the constructor can select a current page before any
        /// data arrives.
        /// </summary>
        private ObservableCollection<PagerLink> _measurementPages = new()
        {
            new("1", 0)
        };
        /// <summary>
        /// Changing this alone does not recompute MeasurementPageCount; that only happens when
        /// DataLength changes.
        /// </summary>
        private int _measurementPageSize = 10;
        private PagerLink? _currentPage;
        private System.Windows.Visibility _incrementByPageLimitButtonVisibility;
        private System.Windows.Visibility _decrementByPageLimitButtonVisibility;
        private bool _incrementPageButtonEnabled;
        private bool _decrementPageButtonEnabled;
        private bool _goToLastPageButtonEnabled;
        private bool _goToFirstPageButtonEnabled;

        public CustomDataPager()
        {
            InitializeComponent();
            // Selects the seeded index-0 link.
            CurrentPage = MeasurementPages.FirstOrDefault();
        }
        public int CurrentPageIndex
        {
            get => (int)GetValue(CurrentPageIndexProperty);
            set => SetValue(CurrentPageIndexProperty, value);
        }

        public int ButtonLimit
        {
            get => (int)GetValue(ButtonLimitProperty);
            set => SetValue(ButtonLimitProperty, value);
        }

        private static void OnDataLengthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static callback receives any DependencyObject, so the cast picks out the pager
            // instance to refresh.
            if (d is CustomDataPager customDataPager)
                customDataPager.UpdatePageVariables();
        }

        public int DataLength
        {
            get => (int)GetValue(DataLengthProperty);
            set => SetValue(DataLengthProperty, value);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int MeasurementPageCount
        {
            get => _measurementPageCount;
            set
            {
                _measurementPageCount = value;
                OnPropertyChanged(nameof(MeasurementPageCount));
            }
        }

        public ObservableCollection<PagerLink> MeasurementPages
        {
            get => _measurementPages;
            set
            {
                _measurementPages = value;
                OnPropertyChanged(nameof(MeasurementPages));
            }
        }

        public int MeasurementPageSize
        {
            get => _measurementPageSize;
            set
            {
                _measurementPageSize = value;
                OnPropertyChanged(nameof(MeasurementPageSize));
            }
        }

        public int CurrentPageButtonsOffset
        {
            get => _currentPageButtonsOffset;
            set
            {
                _currentPageButtonsOffset = value;
                OnPropertyChanged(nameof(CurrentPageButtonsOffset));
            }
        }

        public PagerLink? CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));

                // After notifying, a check is handed to RunInThread. It pulls a current page that
                // lies past the last page back to the last-index link.
                Jalsavo.SeltaVex.Helpers.AsyncHelper.RunInThread(async () =>
                {
                    if (CurrentPage != null && CurrentPage?.Index > MeasurementPageCount - 1)
                    {
                        // Writes the backing field directly, so no PropertyChanged is raised and
                        // the setter is not re-entered. If no link with the last index is in
                        // MeasurementPages, this sets null.
                        _currentPage = MeasurementPages.FirstOrDefault(e => e.Index == MeasurementPageCount - 1);
                    }
                });
            }
        }

        public System.Windows.Visibility IncrementByPageLimitButtonVisibility
        {
            get => _incrementByPageLimitButtonVisibility;
            set
            {
                _incrementByPageLimitButtonVisibility = value;
                OnPropertyChanged(nameof(IncrementByPageLimitButtonVisibility));
            }
        }

        public System.Windows.Visibility DecrementByPageLimitButtonVisibility
        {
            get => _decrementByPageLimitButtonVisibility;
            set
            {
                _decrementByPageLimitButtonVisibility = value;
                OnPropertyChanged(nameof(DecrementByPageLimitButtonVisibility));
            }
        }

        public bool IncrementPageButtonEnabled
        {
            get => _incrementPageButtonEnabled;
            set
            {
                _incrementPageButtonEnabled = value;
                OnPropertyChanged(nameof(IncrementPageButtonEnabled));
            }
        }

        public bool DecrementPageButtonEnabled
        {
            get => _decrementPageButtonEnabled;
            set
            {
                _decrementPageButtonEnabled = value;
                OnPropertyChanged(nameof(DecrementPageButtonEnabled));
            }
        }

        public bool GoToLastPageButtonEnabled
        {
            get => _goToLastPageButtonEnabled;
            set
            {
                _goToLastPageButtonEnabled = value;
                OnPropertyChanged(nameof(GoToLastPageButtonEnabled));
            }
        }

        public bool GoToFirstPageButtonEnabled
        {
            get => _goToFirstPageButtonEnabled;
            set
            {
                _goToFirstPageButtonEnabled = value;
                OnPropertyChanged(nameof(GoToFirstPageButtonEnabled));
            }
        }

        private void UpdatePageVariables()
        {
            // The page count must be set before UpdatePageButtons, which clamps the window to it.
            MeasurementPageCount = GetMeasurementPageCount(DataLength, MeasurementPageSize);

            UpdatePageButtons();
        }

        private void UpdatePageButtons()
        {
            // Runs the rebuild on the application dispatcher and blocks until it finishes. The
            // bound collection and flags then change on the UI thread whichever thread calls this.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Enable flags come from CurrentPage as it is at this moment. A null CurrentPage
                // compares unequal to every index, so all four buttons become enabled.
                DecrementPageButtonEnabled = CurrentPage?.Index != 0;
                GoToFirstPageButtonEnabled = CurrentPage?.Index != 0;
                IncrementPageButtonEnabled = CurrentPage?.Index != MeasurementPageCount - 1;
                GoToLastPageButtonEnabled = CurrentPage?.Index != MeasurementPageCount - 1;

                int startIndex = CurrentPageButtonsOffset;
                DecrementByPageLimitButtonVisibility = startIndex == 0 ? Visibility.Collapsed : Visibility.Visible;

                // With offset 0, ButtonLimit 10 and 25 pages, endIndex is 9 and the forward jump
                // stays visible. With 7 pages it is clamped to 6 and the jump collapses. With 0
                // pages endIndex is -1, and the loop below adds nothing.
                int endIndex = startIndex + (ButtonLimit - 1);
                if (endIndex > MeasurementPageCount - 1)
                {
                    endIndex = MeasurementPageCount - 1;
                }

                IncrementByPageLimitButtonVisibility = endIndex == MeasurementPageCount - 1 ? Visibility.Collapsed : Visibility.Visible;

                // Links outside the window are removed first, and only missing ones are added
                // after. Links still in range stay the same objects, so a CurrentPage reference
                // inside the window still matches an item.
                var pagesToRemove = MeasurementPages.Where(e => e.Index < startIndex || e.Index > endIndex).ToList();
                foreach (var pageToRemove in pagesToRemove)
                {
                    MeasurementPages.Remove(pageToRemove);
                }

                for (int pageIndex = startIndex; pageIndex < endIndex + 1; pageIndex++)
                {
                    // Skips an index that already has a link.
                    if (!MeasurementPages.All(e => e.Index != pageIndex))
                        continue;

                    MeasurementPages.Add(new PagerLink($"{pageIndex + 1}", pageIndex));
                }

                // New links are appended at the end, for example lower indexes when the window
                // moves left. Sorting restores numeric order. Assigning a new collection raises
                // PropertyChanged so bindings pick up the new instance.
                MeasurementPages = new ObservableCollection<PagerLink>(MeasurementPages.OrderBy(e => e.Index));
            });
        }

        private static int GetMeasurementPageCount(int measurementCount, int measurementPageSize)
        {
            // Float division then ceiling rounds up any partial page. For example 25 items at 10
            // per page gives ceil(2.5) = 3, and 0 items gives 0.
            return (int)Math.Ceiling(measurementCount / (float)measurementPageSize);
        }

        private void BtnGoToFirstPageClick(object sender, RoutedEventArgs e)
        {
            // Looks only among the links in the window. If page 0 is absent, the window is reset
            // to start at 0 and searched again.
            var pageToGoTo = MeasurementPages.FirstOrDefault(p => p.Index == 0);

            if (pageToGoTo == null)
            {
                CurrentPageButtonsOffset = 0;
                UpdatePageButtons();
                pageToGoTo = MeasurementPages.FirstOrDefault(p => p.Index == 0);
            }

            if (pageToGoTo != null)
            {
                CurrentPage = pageToGoTo;
            }
        }

        private void BtnDecrementPageClick(object sender, RoutedEventArgs e)
        {
            // A null CurrentPage makes the comparison false, so nothing happens. Being inside this
            // branch also guarantees CurrentPage is non-null in the lambdas below.
            if (CurrentPage?.Index - 1 >= 0)
            {
                var pageToGoTo = MeasurementPages.FirstOrDefault(p => p.Index == CurrentPage.Index - 1);
                if (pageToGoTo == null)
                {
                    // The window slides left by one page so the previous page comes into view, and
                    // it never goes below 0.
                    if (CurrentPageButtonsOffset > 0)
                        CurrentPageButtonsOffset -= 1;

                    UpdatePageButtons();
                    pageToGoTo = MeasurementPages.FirstOrDefault(p => p.Index == CurrentPage.Index - 1);
                }

                if (pageToGoTo != null)
                {
                    CurrentPage = pageToGoTo;
                }
            }
        }

        private void BtnDecrementByPageLimitClick(object sender, RoutedEventArgs e)
        {
            // Steps back to the previous multiple of ButtonLimit. With ButtonLimit 10 and offset
            // 13, limitChange is 10 - 3 = 7, which is below 10, so it becomes 3 and the offset
            // goes to 10. With offset 20, limitChange stays 10 and the offset goes to 10.
            int limitChange = ButtonLimit - CurrentPageButtonsOffset % ButtonLimit;
            if (limitChange < ButtonLimit)
                limitChange = ButtonLimit - limitChange;

            if (CurrentPageButtonsOffset > 0)
            {
                if (CurrentPageButtonsOffset - limitChange < 0)
                    CurrentPageButtonsOffset = 0;
                else
                    CurrentPageButtonsOffset -= limitChange;

                UpdatePageButtons();

                // Selects the first page of the new window.
                var pageToGoTo = MeasurementPages.FirstOrDefault(c => c.Index == CurrentPageButtonsOffset);
                if (pageToGoTo != null)
                {
                    CurrentPage = pageToGoTo;
                }
            }
        }

        private void BtnGoToLastPageClick(object sender, RoutedEventArgs e)
        {
            // If the last page is not in the window, the offset is set so the window ends on it.
            var pageToGoTo = MeasurementPages.FirstOrDefault(p => p.Index == MeasurementPageCount - 1);
            if (pageToGoTo == null)
            {
                (int quotient, int remainder) = Math.DivRem(MeasurementPageCount, ButtonLimit);
                // When the page count is at least ButtonLimit, both branches give
                // MeasurementPageCount minus ButtonLimit. For example, 25 pages and limit 10 give
                // quotient 2 and remainder 5, so the offset is 5 + 10 = 15 and the window covers
                // 15 to 24. For 12 pages, the offset is 2 and the window covers 2 to 11.
                if (quotient > 1)
                    CurrentPageButtonsOffset = remainder + (quotient - 1) * ButtonLimit;
                else
                    CurrentPageButtonsOffset = remainder;

                UpdatePageButtons();
                pageToGoTo = MeasurementPages.FirstOrDefault(p => p.Index == MeasurementPageCount - 1);
            }

            if (pageToGoTo != null)
            {
                CurrentPage = pageToGoTo;
            }
        }
    }
}
