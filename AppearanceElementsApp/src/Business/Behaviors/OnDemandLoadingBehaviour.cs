/*
 * Connects a DbResultViewerControl's data pager and grid to a view model resolved from the IoC
 * container, so measurement meta rows load one page at a time. When the control loads, the
 * behavior initializes the view model, fetches the row count, sets it as DataContext, hooks the
 * pager and grid events, and asks for the first page. Sort changes store the column and direction
 * in fields that every later page load passes to the view model. Sort and filter changes clear the
 * pager cache and return to page one. A DbRefresh from the view model reloads the current page on
 * the UI thread.
 */
using AppearanceElementsApp.UI.User_Controls.DbResultViewer;
using Microsoft.Xaml.Behaviors;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Ioc;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Controls.DataPager;
using Syncfusion.UI.Xaml.Grid;
using System.Windows;

namespace AppearanceElementsApp.Business.Behaviors
{
    public class OnDemandLoadingBehaviour : Behavior<DbResultViewerControl>
    {
        private DbResultViewerControlViewModel _viewModel;
        /// <summary>
        /// Null until the grid reports its first added sort description; it is passed to each load
        /// as it stands.
        /// </summary>
        private string _sortColumnName;
        /// <summary>
        /// Defaults to false, so loads before any sort pass a descending flag.
        /// </summary>
        private bool _sortAscending;

        protected override void OnAttached()
        {
            // Only Loaded is hooked here; the pager and grid handlers are attached after the view
            // model is ready.
            AssociatedObject.Loaded += OnAssociateObjectLoad;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnAssociateObjectLoad;
            AssociatedObject.DataPager1.OnDemandLoading -= OnDemandLoading;
            AssociatedObject.SfDataGrid.SortColumnsChanging -= OnSortColumnChanging;
            AssociatedObject.SfDataGrid.FilterChanging -= OnFilterChanging;
        }

        /// <summary>
        /// The order matters: the view model is initialized, counted and set as DataContext before
        /// the pager handlers are attached and the first page is requested, so OnDemandLoading
        /// always finds _viewModel set.
        /// </summary>
        private async void OnAssociateObjectLoad(object sender, RoutedEventArgs e)
        {
            _viewModel = Ioc.Resolve<DbResultViewerControlViewModel>();
            _viewModel.IsActive = true;
            await _viewModel.Initialize();

            await _viewModel.GetMeasurementMetaCount();

            _viewModel.DbRefresh += ViewModel_DBRefresh;

            AssociatedObject.DataContext = _viewModel;
            AssociatedObject.DataPager1.OnDemandLoading += OnDemandLoading;
            AssociatedObject.SfDataGrid.SortColumnsChanging += OnSortColumnChanging;
            AssociatedObject.SfDataGrid.FilterChanging += OnFilterChanging;

            // Requesting the first page makes the pager raise OnDemandLoading, which fetches the
            // initial rows.
            AssociatedObject.DataPager1.MoveToFirstPage();
        }

        private async void ViewModel_DBRefresh()
        {
            // DbRefresh may fire on any thread, so the reload is moved onto the UI thread. The
            // async lambda makes Invoke return a Task, and that Task is awaited.
            await Dispatcher.Invoke(async () =>
            {

                if (_viewModel is null || AssociatedObject?.DataPager1?.PagedSource is null)
                    return;

                // Commits an open cell edit before the cache is cleared, so the edit is not lost
                // when rows reload.
                if (AssociatedObject?.SfDataGrid?.SelectionController?.CurrentCellManager?.CurrentCell?.IsEditing == true)
                    AssociatedObject.SfDataGrid.SelectionController.CurrentCellManager.EndEdit(true);

                AssociatedObject.DataPager1.PagedSource.ResetCache();
                AssociatedObject.DataPager1.PagedSource.ResetCacheForPage(AssociatedObject.DataPager1.PageIndex);

                // The start offset is PageIndex * PageSize; for example, page 2 with size 50 loads
                // rows 100 to 149.
                var items = await _viewModel.LoadPagedMeasurementMetaDataWithPredicates(_sortColumnName, _sortAscending, AssociatedObject.DataPager1.PageIndex * AssociatedObject.DataPager1.PageSize, AssociatedObject.DataPager1.PageSize);

                AssociatedObject.DataPager1.LoadDynamicItems(AssociatedObject.DataPager1.PageIndex * AssociatedObject.DataPager1.PageSize, items);

                ((CollectionViewAdv)AssociatedObject.DataPager1.PagedSource).Refresh();

                // Column widths are recalculated so auto-sized columns fit the newly loaded
                // values.
                AssociatedObject.SfDataGrid.GridColumnSizer.ResetAutoCalculationforAllColumns();
                AssociatedObject.SfDataGrid.GridColumnSizer.Refresh();
            });

            
        }

        private void OnSortColumnChanging(object sender, GridSortColumnsChangingEventArgs e)
        {
            AssociatedObject.DataPager1.PagedSource.ResetCache();
            AssociatedObject.DataPager1.PagedSource.ResetCacheForPage(AssociatedObject.DataPager1.PageIndex);

            // Only Add or Replace with at least one added item updates the sort, and only the
            // first description is used. A Remove leaves the previous column and direction in
            // place.
            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                 e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace) &&
                e.AddedItems.Count > 0)
            {
                var sortDescription = e.AddedItems[0];
                _sortAscending = sortDescription.SortDirection == System.ComponentModel.ListSortDirection.Ascending;
                _sortColumnName = sortDescription.ColumnName;
            }

            // Returning to page one restarts loading from the top under the new sort.
            AssociatedObject.DataPager1.MoveToFirstPage();
        }

        private async void OnDemandLoading(object sender, OnDemandLoadingEventArgs args)
        {
            var items = await _viewModel.LoadPagedMeasurementMetaDataWithPredicates(_sortColumnName, _sortAscending, args.StartIndex, args.PageSize);
            // Materializes the result once and reuses it directly when it is already an array.
            var loadedItems = items as MeasurementMeta[] ?? items.ToArray();

            // An empty page loads nothing, but the view is still refreshed and columns still
            // resized.
            if (loadedItems.Any())
            {
                AssociatedObject.DataPager1.LoadDynamicItems(args.StartIndex, loadedItems);
            }

            ((CollectionViewAdv)AssociatedObject.DataPager1.PagedSource).Refresh();

            AssociatedObject.SfDataGrid.GridColumnSizer.ResetAutoCalculationforAllColumns();
            AssociatedObject.SfDataGrid.GridColumnSizer.Refresh();
        }

        private void OnFilterChanging(object sender, GridFilterEventArgs e)
        {
            AssociatedObject.DataPager1.PagedSource.ResetCache();
            AssociatedObject.DataPager1.PagedSource.ResetCacheForPage(AssociatedObject.DataPager1.PageIndex);

            var filterCriteria = new List<FilterCriterion>();

            // MappingName is the bound property name, and it is shared by every predicate on this
            // column.
            var columnName = e.Column.MappingName;

            foreach (var predicate in e.FilterPredicates ?? new List<FilterPredicate>())
            {
                var criterion = new FilterCriterion
                {
                    ColumnName = columnName,
                    FilterType = ConvertToFilterType(predicate.FilterType),
                    FilterValue = predicate.FilterValue
                };

                filterCriteria.Add(criterion);
            }

            AssociatedObject.DataPager1.MoveToFirstPage();
        }

        /// <summary>
        /// Maps each supported grid filter type to the matching string operation; any other type
        /// throws NotSupportedException out of OnFilterChanging.
        /// </summary>
        private ExpressionStringOperations ConvertToFilterType(FilterType syncfusionFilterType)
        {
            switch (syncfusionFilterType)
            {
                case Syncfusion.Data.FilterType.Equals:
                    return ExpressionStringOperations.EqualTo;
                case Syncfusion.Data.FilterType.NotEquals:
                    return ExpressionStringOperations.NotEqualTo;
                case Syncfusion.Data.FilterType.Contains:
                    return ExpressionStringOperations.Contains;
                case Syncfusion.Data.FilterType.GreaterThan:
                    return ExpressionStringOperations.GreaterThan;
                case Syncfusion.Data.FilterType.LessThan:
                    return ExpressionStringOperations.LessThan;
                case Syncfusion.Data.FilterType.StartsWith:
                    return ExpressionStringOperations.StartsWith;
                case Syncfusion.Data.FilterType.EndsWith:
                    return ExpressionStringOperations.EndsWith;
                case Syncfusion.Data.FilterType.LessThanOrEqual:
                    return ExpressionStringOperations.LessThanOrEqual;
                case Syncfusion.Data.FilterType.GreaterThanOrEqual:
                    return ExpressionStringOperations.GreaterThanOrEqual;
                case Syncfusion.Data.FilterType.NotStartsWith:
                    return ExpressionStringOperations.NotStartsWith;
                case Syncfusion.Data.FilterType.NotEndsWith:
                    return ExpressionStringOperations.NotEndsWith;
                case Syncfusion.Data.FilterType.NotContains:
                    return ExpressionStringOperations.NotContains;
                default:
                    throw new NotSupportedException($"Unsupported filter type: {syncfusionFilterType}");
            }
        }
    }

}
