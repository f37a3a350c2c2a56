using AppearanceElementsApp.Backend.Testing;

namespace AppearanceElementsApp.UI.Views.DeveloperOptions;

/// <summary>
/// The developer switch for the simulated Aesthetix kernel, beside the kernel auto start.
/// </summary>
public partial class DeveloperOptionsViewModel
{
    #region Properties

    /// <summary>
    /// Whether the Aesthetix device and modules take their results from <see cref="TestBackend"/> (the simulated
    /// kernel) instead of starting the kernel; it applies from the next device discovery.
    /// </summary>
    public bool IsTestBackendEnabled
    {
        get => TestBackend.IsEnabled;
        set
        {
            // Skips the store and the notification when the value is unchanged, so bindings only
            // see real changes.
            if (TestBackend.IsEnabled == value)
            {
                return;
            }

            // Takes effect only at the next device discovery; devices already found keep their
            // current source.
            TestBackend.IsEnabled = value;
            OnPropertyChanged();
        }
    }

    #endregion
}
