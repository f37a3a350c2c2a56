using AppearanceElementsApp.UI.User_Controls.Tams.TamsCalibrationManager;

namespace AppearanceElementsApp.UI.Views.TamsDeviceView;

/// <summary>
/// The calibration manager of the TAMS device page: a manager that is closed or replaced stops following the current
/// device.
/// </summary>
public partial class TamsDeviceViewModel
{
    #region Calibration Manager

    /// <summary>
    /// The old manager is disposed whenever it is replaced or cleared, including the null set in
    /// Dispose.
    /// </summary>
    partial void OnTamsCalibrationManagerViewModelChanged(TamsCalibrationManagerViewModel? oldValue,
        TamsCalibrationManagerViewModel? newValue) => oldValue?.Dispose();

    #endregion
}
