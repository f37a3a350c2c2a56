/*
 * Manages calibration data per device serial number and licensed modules. A current device is set,
 * calibrations are read or replaced asynchronously, and each module's status, which may be null,
 * can be queried. CalibrationsUpdated signals changes, and owners must dispose the service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.Business.Services.App;

public interface ICalibrationService : IDisposable
{
    event EventHandler? CalibrationsUpdated;
    
    void SetCurrentDevice(string deviceSerialNumber, IEnumerable<AesthetixModule> licensedModules);

    Task<IList<CalibrationProperties>> GetCalibrationsAsync(string deviceSerialNumber, IEnumerable<ModuleBase> licensedModules);

    Task UpdateCalibrations(
        string deviceSerialNumber,
        IList<CalibrationProperties> calibrations);

    CalibrationStatus? GetCalibrationStatusByModule(AesthetixModule module);
}
