using AppearanceElementsApp.Models.Aesthetix;

namespace AppearanceElementsApp;

/// <summary>
/// Values shared by several screens of the app.
/// </summary>
public static partial class Constants
{
    #region Aesthetix

    /// <summary>
    /// The order in which the LED animations light the Aesthetix aspecular ring LEDs: once round the ring, from 0°.
    /// </summary>
    public static List<AesthetixDevice.LedNames> AesthetixLedIdOrder =>
    [
        AesthetixDevice.LedNames.AspecRingAt0,
        AesthetixDevice.LedNames.AspecRingAt60,
        AesthetixDevice.LedNames.AspecRingAt120,
        AesthetixDevice.LedNames.AspecRingAt180,
        AesthetixDevice.LedNames.AspecRingAt240,
        AesthetixDevice.LedNames.AspecRingAt300
    ];

    #endregion
}
