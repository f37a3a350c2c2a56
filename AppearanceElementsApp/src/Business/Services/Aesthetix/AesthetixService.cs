/*
 * Provides a shared, lazily created service whose observable current selected module starts as the
 * factory's SurfaceBrilliance module.
 */
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Business.Services.Aesthetix
{
    public partial class AesthetixService : ObservableObject
    {
        private static AesthetixService _instance;
        private static readonly object _lock = new object();
        public static AesthetixService Instance
        {
            get
            {
                lock (_lock)
                {
                    // Under the lock, concurrent first reads create just one instance.
                    return _instance ?? (_instance = new AesthetixService());
                }
            }
        }
        /// <summary>
        /// The toolkit generates a change-notifying CurrentSelectedModule property from this field.
        /// </summary>
        [ObservableProperty]
        Module _currentSelectedModule = ModuleFactory.GetModule(ModuleNames.SurfaceBrilliance);
    }
}
