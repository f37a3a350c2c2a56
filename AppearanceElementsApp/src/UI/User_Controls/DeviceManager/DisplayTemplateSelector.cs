/*
 * Picks which data template a device-manager view shows for a DisplayType value: the list of
 * available devices, the device-type picker, or a connection screen for one kind of device.
 */
using AppearanceElementsApp.Models.Enums;
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.DeviceManager;

public class DisplayTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// Each template is meant to be set in markup; if one is left unset, its case returns null.
    /// </summary>
    public DataTemplate AvailableDevices { get; set; }
    public DataTemplate DeviceTypeSelection { get; set; }

    public DataTemplate AesthetixConnectionScreen { get; set; }
    public DataTemplate TamsConnectionScreen { get; set; }

    public DataTemplate IdInlineConnectionScreen { get; set; }
    public DataTemplate IdMiniConnectionScreen { get; set; }
    public DataTemplate IdMockConnectionScreen { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {

        // A null item or any item that is not a DisplayType gets the available-devices template.
        if (item is DisplayType displayType)
        {
            // Any enum value not listed here also falls back to the available-devices template.
            return displayType switch
            {
                DisplayType.Available => AvailableDevices,
                DisplayType.SelectType => DeviceTypeSelection,

                DisplayType.Aesthetix => AesthetixConnectionScreen,
                DisplayType.Tams => TamsConnectionScreen,

                DisplayType.IdInline => IdInlineConnectionScreen,
                DisplayType.IdMini => IdMiniConnectionScreen,
                DisplayType.IdMock => IdMockConnectionScreen,
                _ => AvailableDevices,
            };
        }
        return AvailableDevices;
    }
}
