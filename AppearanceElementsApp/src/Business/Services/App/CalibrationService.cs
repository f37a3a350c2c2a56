/*
 * Keeps one JSON file of calibration records per device serial under the settings folder and keeps
 * the licensed modules' calibration lists in step with those records. SetCurrentDevice caches the
 * modules, runs GetCalibrationsAsync to load, reconcile, expire and save the records into
 * _validCalibrations, then polls once. A one-minute timer repeats that poll, re-checking expiry on
 * the cached list in place and raising CalibrationsUpdated when a record is past its window.
 * UpdateCalibrations writes caller-supplied records and raises the same event; the timer callback
 * and SetCurrentDevice share _validCalibrations and the modules' lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Business.Services.App
{
   public class CalibrationService : ICalibrationService, IDisposable
   {
        /// <summary>
        /// Each device's records live in "&lt;serial&gt;.json" inside this folder.
        /// </summary>
        private readonly string _storagePath = Path.Combine(AppService.SettingsPath, "CalibrationData");
        /// <summary>
        /// Stays null until SetCurrentDevice runs, and timer ticks do nothing while it is null.
        /// </summary>
        private IEnumerable<AesthetixModule> _currentLicensedModules = null;
        private readonly System.Timers.Timer _pollTimer;
        /// <summary>
        /// Replaced as a whole by GetCalibrationsAsync, while polls change the Status of its items
        /// in place.
        /// </summary>
        private List<CalibrationProperties> _validCalibrations = new();

        public event EventHandler CalibrationsUpdated;

        public CalibrationService()
        {
            // 60000 ms is one minute, and the timer starts here, so ticks arrive before any device
            // is set.
            _pollTimer = new System.Timers.Timer(60000); 
            _pollTimer.Elapsed += async (s, e) => await PollCurrentDeviceAsync();
            _pollTimer.AutoReset = true;
            _pollTimer.Start();
        }

        /// <summary>
        /// Being async void, callers cannot await its completion or catch its exceptions.
        /// </summary>
        public async void SetCurrentDevice(string deviceSerialNumber, IEnumerable<AesthetixModule> licensedModules)
        {
            // Materialized once so the same array is both cached for polling and used for loading.
            var modulesArray = licensedModules as AesthetixModule[] ?? licensedModules.ToArray();
            _currentLicensedModules = modulesArray;

            await GetCalibrationsAsync(deviceSerialNumber, modulesArray);

            await PollCurrentDeviceAsync();
        }

        public async Task<IList<CalibrationProperties>> GetCalibrationsAsync(
            string deviceSerialNumber,
            IEnumerable<ModuleBase> licensedModules)
        {
            // Example: the file holds Gloss and Old while the modules offer Gloss and Texture;
            // Texture is added from the module defaults, Old is dropped, and the list is saved
            // because a name was missing.
            var modules = licensedModules as ModuleBase[] ?? licensedModules.ToArray();
            var calibrations = await LoadCalibrationsAsync(deviceSerialNumber, modules);

            var loadedCalibrations = calibrations.ToList();

            var requiredNames = modules
                .SelectMany(m => m.AvailableCalibrations)
                .Select(c => c.Name)
                .ToHashSet();

            var existingNames = loadedCalibrations.Select(c => c.Name).ToHashSet();

            var missingNames = requiredNames.Except(existingNames).ToArray();

            foreach (var missingName in missingNames)
            {
                // When several modules offer the same name, the first module's definition is used.
                var missingCalibration = modules
                    .SelectMany(m => m.AvailableCalibrations)
                    .FirstOrDefault(c => c.Name == missingName);

                if (missingCalibration != null)
                    loadedCalibrations.Add(missingCalibration);
            }

            // A file that only loses obsolete entries is not rewritten, since the save below
            // checks only missing names and expiry.
            var obsoleteNames = existingNames.Except(requiredNames);
            loadedCalibrations.RemoveAll(c => obsoleteNames.Contains(c.Name));

            bool hasUpdated = false;
            foreach (var calibration in loadedCalibrations)
            {
                if (SetExpiredIfNeeded(calibration))
                    hasUpdated = true;
            }

            // With no file, the defaults already cover every required name, so nothing is saved
            // unless a default has expired.
            if (missingNames.Any() || hasUpdated)
                await SaveCalibrationsAsync(deviceSerialNumber, loadedCalibrations);
            
            // Sorting by name gives each module's filtered array below a stable name order.
            _validCalibrations = loadedCalibrations
                .Where(c => requiredNames.Contains(c.Name))
                .OrderBy(c => c.Name)
                .ToList();

            foreach (var module in modules)
            {
                var filtered = _validCalibrations
                    .Where(c => module.AvailableCalibrations
                        .Any(ac => ac.Name == c.Name))
                    .ToArray();

                // Replacing a module's list with items from _validCalibrations makes the module
                // share those objects, so later in-place expiry is visible through the module.
                if (!module.AvailableCalibrations.SequenceEqual(filtered))
                {
                    module.AvailableCalibrations = filtered;
                }
            }

            return _validCalibrations;
        }

        /// <summary>
        /// Gloss is checked before Texture. Example: Gloss Expired and Texture Valid gives Expired,
        /// and null means every relevant calibration is Valid or absent.
        /// </summary>
        public CalibrationStatus? GetCalibrationStatusByModule(AesthetixModule module)
        {
            if (module.AvailableMetricIds.Contains(AesthetixMetricIds.Gloss))
            {
                var gloss = module.AvailableCalibrations.FirstOrDefault(c => c.Name == "Gloss");
                if (gloss is { Status: not CalibrationStatus.Valid }) return gloss.Status;
            }

            if (module.AvailableMetricIds.Contains(AesthetixMetricIds.Cell))
            {
                var texture = module.AvailableCalibrations.FirstOrDefault(c => c.Name == "Texture");
                if (texture is { Status: not CalibrationStatus.Valid }) return texture.Status;
            }

            return null;
        }
        
        /// <summary>
        /// _validCalibrations is not refreshed here, and the new records are read back on the next
        /// GetCalibrationsAsync.
        /// </summary>
        public async Task UpdateCalibrations(string deviceSerialNumber, IList<CalibrationProperties> calibrations)
        {
            await SaveCalibrationsAsync(deviceSerialNumber, calibrations);
            OnCalibrationsUpdated();
        }

        public void Dispose()
        {
            _pollTimer?.Stop();
            _pollTimer?.Dispose();
        }

        private void OnCalibrationsUpdated()
        {
            CalibrationsUpdated?.Invoke(this, EventArgs.Empty);
        }
        
        private async Task PollCurrentDeviceAsync()
        {
            if (_currentLicensedModules != null)
            {
                await PollAndSyncCalibrationsAsync(_currentLicensedModules);
            }
        }

        private async Task<IList<CalibrationProperties>> LoadCalibrationsAsync(string deviceSerialNumber, IEnumerable<ModuleBase> licensedModules)
        {
            var filePath = Path.Combine(_storagePath, $"{deviceSerialNumber}.json");

            // Unsaved defaults are returned here, so a first run writes a file only if something
            // expires.
            if (!File.Exists(filePath)) return GetDefaultCalibrations(licensedModules);
            
            var json = await File.ReadAllTextAsync(filePath);
            // A file containing JSON null gives an empty list, and every required name is then
            // added as missing and saved.
            return JsonConvert.DeserializeObject<List<CalibrationProperties>>(json) ?? new List<CalibrationProperties>();
        }

        private async Task SaveCalibrationsAsync(string deviceSerialNumber, IList<CalibrationProperties> calibrations)
        {
            Directory.CreateDirectory(_storagePath);
            var filePath = Path.Combine(_storagePath, $"{deviceSerialNumber}.json");
            var json = JsonConvert.SerializeObject(calibrations, Formatting.Indented);
            await File.WriteAllTextAsync(filePath, json);
        }
        
        private IList<CalibrationProperties> GetDefaultCalibrations(IEnumerable<ModuleBase> licensedModules)
        {
            return licensedModules
                .SelectMany(m => m.AvailableCalibrations)
                .DistinctBy(c => c.Name)
                .ToList();
        }

        /// <summary>
        /// Example: last calibrated 7 days ago gives 7 &gt; 6, so the record is set to Expired and
        /// true is returned; at exactly 6 days it stays unchanged. Records with no date or
        /// DateTime.MinValue are never expired.
        /// </summary>
        private static bool SetExpiredIfNeeded(
            CalibrationProperties calibration,
            double expirationDays = 6)
        {
            if (calibration.LastCalibratedDate is not { } lastCalibratedDate ||
                lastCalibratedDate == DateTime.MinValue)
            {
                return false;
            }

            if ((DateTime.UtcNow - lastCalibratedDate).TotalDays <= expirationDays)
            {
                return false;
            }

            calibration.Status = CalibrationStatus.Expired;
            return true;
        }

        /// <summary>
        /// Expiry found here is not written to disk, and the next load re-derives it from the
        /// stored dates.
        /// </summary>
        private Task<bool> PollAndSyncCalibrationsAsync(IEnumerable<ModuleBase> licensedModules)
        {
            var modules = licensedModules as ModuleBase[] ?? licensedModules.ToArray();
            var calibrations = _validCalibrations;
            var hasUpdated = false;
            var allCalibrationsValid = true;
            
            foreach (var calibration in calibrations)
            {
                if (SetExpiredIfNeeded(calibration))
                    hasUpdated = true;
                
                if (calibration.Status != CalibrationStatus.Valid)
                    allCalibrationsValid = false;
            }
            
            foreach (var module in modules)
            {
                var filtered = calibrations
                    .Where(c => module.AvailableCalibrations
                        .Any(ac => ac.Name == c.Name))
                    .OrderBy(c => c.Name)
                    .ToArray();

                if (!module.AvailableCalibrations.SequenceEqual(filtered))
                {
                    module.AvailableCalibrations = filtered;
                }
            }

            // SetExpiredIfNeeded returns true for any record past its window whatever its current
            // status, so the event fires on every tick while such a record remains.
            if (hasUpdated)
                OnCalibrationsUpdated();
            
            return Task.FromResult(allCalibrationsValid);
        }
   }
}
