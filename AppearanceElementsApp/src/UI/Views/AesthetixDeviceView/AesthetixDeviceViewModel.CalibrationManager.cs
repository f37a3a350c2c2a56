using AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixCalibrationManager;

namespace AppearanceElementsApp.UI.Views.AesthetixDeviceView;

/// <summary>
/// The calibration manager of the Aesthetix device page: a manager that is closed or replaced stops following the
/// current device.
/// </summary>
public partial class AesthetixDeviceViewModel
{
    #region Calibration Manager

    /// <summary>
    /// Disposes the manager being replaced, whether it was closed (set to null) or swapped for a
    /// new one. The new value is not touched.
    /// </summary>
    partial void OnAesthetixCalibrationManagerViewModelChanged(AesthetixCalibrationManagerViewModel? oldValue,
        AesthetixCalibrationManagerViewModel? newValue) => oldValue?.Dispose();

    #endregion
}
