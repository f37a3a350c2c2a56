/*
 * Dialog view model that edits an Aesthetix device's measurement parameters for one module and
 * applies them. ApplyParameters marks the device busy and sends the parameters. It then picks a
 * path by module name and, on a background thread, recalculates the device's last result, derives
 * display data from it and writes it back to the internal database. SetDefaults uses the same name
 * mapping to write fixed values into the device's watershed or scratch properties. Any module name
 * other than Texture, LinearScratch or PolishingQuality is only logged as an error.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Models.Aesthetix;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.UI.Windows.Aesthetix.AesthetixDeviceConfigWindow
{
    public partial class AesthetixDeviceConfigWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Both arguments are stored as given; every command dereferences them, so neither may be
        /// null.
        /// </summary>
        public AesthetixDeviceConfigWindowViewModel(AesthetixDevice aesthetixDevice, AesthetixModule module)
        {
            AesthetixDevice = aesthetixDevice;
            CurrentModule = module;
        }

        [ObservableProperty]
        private AesthetixDevice _aesthetixDevice;

        [ObservableProperty]
        private AesthetixModule _currentModule;

        [RelayCommand]
        [LogCommand]
        private void ApplyParameters()
        {
            // The busy flag is set before the parameters are sent; nothing in this class clears
            // it.
            AesthetixDevice.DeviceBusy = true;
            // Parameters are sent on the calling thread, before any recalculation starts on the
            // background thread.
            AesthetixDevice.SetMeasurementParametersCommand.Execute(null);
            switch (CurrentModule.Name) {
                case "Texture":
                    // The three steps run in order on one background thread: recalculate, compute
                    // image data for LastAesthetixResult with a factor of 1d, then store that same
                    // result.
                    AsyncHelper.RunInThread(() =>
                    {
                        AesthetixDevice.RecalculateTextureResultCommand.Execute(null);
                        AesthetixResultService.Instance.CalculateImageData(AesthetixDevice.Communications.LastAesthetixResult, 1d);
                        AesthetixResultService.Instance.UpdateResultInInternalDb(AesthetixDevice.Communications.LastAesthetixResult);
                    });
                    break;
                // Both scratch-type module names share one recalculation path.
                case "LinearScratch":
                case "PolishingQuality":
                    AsyncHelper.RunInThread(() =>
                    {
                        AesthetixDevice.RecalculateScratchResultCommand.Execute(null);
                        // Histogram data is built from the recalculated result's raw data before
                        // the result is saved.
                        AesthetixResultService.Instance.CalculateAesthetixHistogramDataFromRaw(AesthetixDevice.Communications.LastAesthetixResult);
                        AesthetixResultService.Instance.UpdateResultInInternalDb(AesthetixDevice.Communications.LastAesthetixResult);
                    });
                    break;
                default:
                    // For an unsupported module the parameters have already been sent and the
                    // device marked busy, but no recalculation runs.
                    RLog.Error("AesthetixDeviceConfigWindowViewModel is trying to recalculate a measurement in " + CurrentModule.Name + " but this is not supported.");
                    break;
            }
        }

        [RelayCommand]
        [LogCommand]
        private void SetDefaults()
        {
            switch (CurrentModule.Name)
            {
                case "Texture":
                    SetWaterShedDefaults();
                    break;
                case "LinearScratch":
                case "PolishingQuality":
                    SetScratchDefaults();
                    break;
                default:
                    RLog.Error("AesthetixDeviceConfigWindowViewModel is trying to set defaults to "+ CurrentModule.Name + " but this is not supported.");
                    break;
            }
        }

        private void SetWaterShedDefaults()
        {
            // Texture defaults; the altitude crop default comes from MeasurementParametersJsonData
            // rather than a literal.
            AesthetixDevice.WatershedThreshold = 0;
            AesthetixDevice.WatershedMorphology = 3;
            AesthetixDevice.WatershedSelectionPercent = 70;
            AesthetixDevice.AltitudeCrop = MeasurementParametersJsonData.DefaultAltitudeCrop();
            AesthetixDevice.IsWatershedMapInverted = false;
        }

        private void SetScratchDefaults()
        {
            // Scratch defaults leave the watershed settings untouched, and the texture defaults
            // leave these untouched.
            AesthetixDevice.ScratchSelection = 100;
            AesthetixDevice.ScratchSensitivity = 5;
            AesthetixDevice.SpotRadius = 100;
        }
    }
}
