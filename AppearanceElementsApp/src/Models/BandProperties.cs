using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.RilNetCalculations.Business.Tams.Models;

namespace AppearanceElementsApp.Models
{
    /// <summary>
    /// Backer class that holds the information around the current status of the bands, and holds basic status information.
    /// </summary>
    public partial class BandProperties : ObservableObject
    {
        /// <summary>
        /// Generated public Band and IsSelected properties raise PropertyChanged; the class must
        /// stay partial for this.
        /// </summary>
        [ObservableProperty]
        private BandStructure _band;

        [ObservableProperty]
        private bool _isSelected;
    }
}
