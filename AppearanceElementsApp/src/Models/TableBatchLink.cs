/*
 * Holds a named table's last pager position and access time as observable properties, starting at
 * the first page when constructed.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Models
{
    public partial class TableBatchLink : ObservableObject
    {
        [ObservableProperty] private string _name;

        [ObservableProperty] private PagerLink _lastPagerLink;
        [ObservableProperty] private DateTime _lastAccessedTime;

        public TableBatchLink(string name)
        {
            // Setting backing fields directly raises no change notifications during construction.
            _name = name;
            _lastPagerLink = new PagerLink("1", 0);
            _lastAccessedTime = DateTime.Now;
        }
    }
}
