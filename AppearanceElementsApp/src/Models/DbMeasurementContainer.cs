/*
 * Observable holder pairing measurement meta data with a measurement component; either can be
 * replaced later with a change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace AppearanceElementsApp.Models
{
    public partial class DbMeasurementContainer : ObservableObject
    {
        [ObservableProperty] private MeasurementMeta _meta;
        [ObservableProperty] private MeasurementComponent _component;

        public DbMeasurementContainer(MeasurementMeta meta, MeasurementComponent component)
        {
            // Assigns the backing fields directly, so the constructor raises no change
            // notifications.
            _meta = meta;
            _component = component;
        }
    }
}
