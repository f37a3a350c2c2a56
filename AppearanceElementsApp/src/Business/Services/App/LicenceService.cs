/*
 * Keeps the licence token store, a JSON array of raw token strings in the settings folder, and
 * sets module licence flags from it. Import runs on a worker thread with a progress window: it
 * unpacks zip archives to temp files, reads tokens from each file as a JSON array or one per line,
 * checks them with AuthService and merges the valid ones into the store. CheckLicences clears
 * every Aesthetix and TAMS module flag, then sets them from the stored tokens for one device, and
 * records tokens locked to other devices for GetLicenceForOtherDevice; both GetLicensedModules
 * methods call it first. Other methods list, prune or remove stored tokens and answer Insiders
 * feature queries, each reading the file anew.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.JsonWebToken;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.Core.Business.Global;
using CommunityToolkit.Mvvm.ComponentModel;
using AppearanceElementsApp.Models.Toasts;
using MethodExtensions = Jalsavo.SeltaVex.Extensions.MethodExtensions;
using Microsoft.Win32;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Licensing;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// The dialog service shows the progress window and message boxes. The two module services own the
/// modules whose IsLicenceValid flags this class writes and HasLicense reads back.
/// </summary>
public class LicenceService(IDialogService dialogService, IAesthetixModuleService aesthetixModuleService,
        ITamsModuleService tamsModuleService) : ObservableObject, ILicenceService
{
    /// <summary>
    /// The whole list is rewritten on each save; indentation from _options only affects writing.
    /// </summary>
    private readonly string _licenceTokenPath = Path.Combine(AppService.SettingsPath, "Licence_Tokens.json");
    /// <summary>
    /// Maps a ModuleID claim of a device-locked token to descriptions of the devices it is locked
    /// to. Each CheckLicences call clears and refills it.
    /// </summary>
    private readonly Dictionary<string, List<string>> _licencesForOtherDevices = [];
    /// <summary>
    /// Description of the device last passed to CheckLicences: its serial number, else its hardware
    /// ID, else "unknown".
    /// </summary>
    private string _checkedDevice = string.Empty;

    private static readonly JsonSerializerSettings _options = new() { Formatting = Formatting.Indented };
    public async Task ImportLicences()
    {
        // Exceptions from the whole import go to the extension wrapper rather than straight to the
        // caller.
        await MethodExtensions.CatchExceptionsAndInformToRetry(RunImportLicences);
    }

    private async Task RunImportLicences()
    {
        var dialog = new OpenFileDialog
        {
            FileName = "",
            DefaultExt = ".txt;.zip;.json;.lic",
            Filter = "License files (*.txt;*.zip;*.json;*.lic)|*.txt;*.zip;*.json;*.lic|All files (*.*)|*.*",
            Multiselect = true
        };
        // A cancelled or closed dialog returns before any progress window appears.
        if (dialog.ShowDialog() != true) return;

        // The two entries match the bar index passed as the second SetProgress argument: 0 is
        // files, 1 is tokens within the current file.
        var progressHandler = dialogService.ShowProgressWindow("LOC_Importing_Licenses", new List<string>
            { "LOC_Importing_Licenses_Files", "LOC_Importing_Licenses_Items" });

        // Awaited, so RunImportLicences finishes only after the thread's import has ended.
        await AsyncHelper.RunInThread(() => ImportLicenses(dialog.FileNames, progressHandler));
    }

    private void ImportLicenses(string[] filenames, IProcessProgressHandler progressHandler)
    {
        // The progress window gets this source to signal cancel. The loops check it between files
        // and between tokens and return before the store is written, so a cancelled import leaves
        // the stored tokens as they were.
        var cts = new CancellationTokenSource();
        progressHandler.CancellationTokenSource = cts;
        try
        {
            // The key is the path to read. The value is true for temp files extracted from a zip,
            // which are deleted after import. For example, selecting a.json and b.zip holding two
            // files gives three keys, two of them true.
            var files = new Dictionary<string, bool>();
            foreach (var filename in filenames)
            {
                if (cts.IsCancellationRequested)
                    return;

                // The test is a case-sensitive suffix match on the extension, so ".ZIP" is read as
                // a plain token file.
                if (Path.GetExtension(filename).EndsWith("zip"))
                {
                    var tempFiles = ExtractLicenseFiles(filename);
                    foreach (var tempFile in tempFiles)
                    {
                        files.Add(tempFile, true);
                    }
                }
                else
                    files.Add(filename, false);
            }

            // Fixed before processing; it is the denominator of the file bar.
            var fileCount = files.Count;

            var authService = new AuthService(aesthetixModuleService, tamsModuleService);
            List<string>? storedTokens = null;
            // Existing tokens are loaded first so new ones merge into them. A missing file, or a
            // file holding JSON null, starts from an empty list.
            if (File.Exists(_licenceTokenPath))
            {
                using var reader = new StreamReader(_licenceTokenPath);
                storedTokens = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(_licenceTokenPath), _options);
            }
            storedTokens ??= [];

            // Keyed by token, so a bad token that occurs in several files is counted once, with
            // its last status.
            var invalidTokens = new Dictionary<string, TokenStatus>();
            var filesProcessed = 0;
            progressHandler.SetProgress(0, 0);

            foreach (var file in files.Keys)
            {
                if (cts.IsCancellationRequested)
                    return;

                // Null for empty files. A null result counts as zero tokens, but the file still
                // advances the file bar.
                var indTokens = GetTokensFromFile(file);
                var tokenCount = indTokens?.Count ?? 0;
                var tokensProcessed = 0;

                indTokens ??= [];
                foreach (var token in indTokens)
                {
                    if (cts.IsCancellationRequested)
                        return;

                    // Blank entries come from empty lines in newline-separated files. They are
                    // skipped and not counted toward the token bar.
                    if (string.IsNullOrEmpty(token))
                        continue;
                    // Only valid tokens reach the store, and only if not already there, so
                    // importing the same file twice adds nothing.
                    var tokenStatus = authService.IsTokenValid(token);

                    if (tokenStatus != TokenStatus.Valid)
                        invalidTokens[token] = tokenStatus;
                    else if (!storedTokens.Contains(token))
                        storedTokens.Add(token);
                    tokensProcessed++;
                    // For example, the third of four tokens sets the token bar to 0.75.
                    progressHandler.SetProgress((double)tokensProcessed / tokenCount, 1);
                }

                filesProcessed++;
                // After each file the file bar advances and the token bar resets for the next
                // file.
                progressHandler.SetProgress((double)filesProcessed / fileCount, 0);
                progressHandler.SetProgress(0, 1);
            }

            // The settings folder may not exist on first import, so it is created before the
            // write.
            Directory.CreateDirectory(AppService.SettingsPath);
            File.WriteAllText(_licenceTokenPath, JsonConvert.SerializeObject(storedTokens, _options));

            try
            {
                // Only temp files extracted from zips are deleted; files the user picked stay. A
                // delete failure is only logged.
                foreach (var filename in files.Where(pair => pair.Value).Select(pair => pair.Key))
                    File.Delete(filename);
            }
            catch(Exception ex)
            {
                RLog.Warning(ex.Message, "Unable to delete temporary license files.");
            }

            // Closed before any message box appears. The finally block closes it again on every
            // path, including early returns and exceptions.
            progressHandler.Close();

            // Zero here means no file was read, e.g. a single zip that holds only folders.
            if (filesProcessed <= 0)
                dialogService.ShowMessageBox("LOC_Error", "LOC_Invalid_Licence_Detected", MessageIcons.Warning);

            else if (invalidTokens.Count > 0)
            {
                // invalidSignature counts every non-valid status except Expired, including both
                // version statuses. Priority: any too-old token shows the too-old message, else
                // any too-new token shows the too-new one, else the detail message gets the two
                // counts. For example, statuses {Expired, Expired, TooNewTokenVersion} show the
                // too-new message.
                var expiredLicenses = invalidTokens.Count(pair => pair.Value == TokenStatus.Expired);
                var invalidSignature = invalidTokens.Count(pair => pair.Value is not TokenStatus.Valid and not TokenStatus.Expired);
                var oldTokenVersion = invalidTokens.Count(pair => pair.Value == TokenStatus.TooOldTokenVersion);
                var newTokenVersion = invalidTokens.Count(pair => pair.Value == TokenStatus.TooNewTokenVersion);
                if (oldTokenVersion > 0)
                    dialogService.ShowMessageBox("LOC_Error", "LOC_Invalid_Licence_Detected_Too_Old", MessageIcons.Warning);
                else if (newTokenVersion > 0)
                    dialogService.ShowMessageBox("LOC_Error", "LOC_Invalid_Licence_Detected_Too_New", MessageIcons.Warning);
                else
                    dialogService.ShowMessageBox("LOC_Error", "LOC_Invalid_Licence_Detected_Details", new object[] { expiredLicenses, invalidSignature }, MessageIcons.Warning);
            }
        }
        finally
        {
            progressHandler.Close();
        }
    }

    /// <summary>
    /// Returns null for a file that is empty after trimming. Text starting with '[' is parsed as a
    /// JSON string array. A parse error, or an empty or null result, falls back to splitting by
    /// lines, trimming each. For example, "abc\r\ndef" gives ["abc", "def"], and invalid JSON
    /// becomes line tokens that later fail validation.
    /// </summary>
    private static List<string>? GetTokensFromFile(string fileName)
    {
        var content = File.ReadAllText(fileName).Trim();
        if (string.IsNullOrEmpty(content))
            return null;

        List<string>? tokens = null;
        if (content.StartsWith('['))
        {
            try
            {
                tokens = JsonConvert.DeserializeObject<List<string>>(content);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Licence file is not a valid JSON token list.");
            }
        }

        if (tokens is null || tokens.Count <= 0)
        {
            // Try newline-separated
            tokens = content.Split('\n').Select(line => line.Trim()).ToList();
        }

        return tokens;
    }

    /// <summary>
    /// Returns an empty list when the archive path does not exist. Entry names are dropped, so
    /// every file entry, even in nested folders, lands in its own temp file. The caller owns
    /// deleting them.
    /// </summary>
    private List<string> ExtractLicenseFiles(string filename)
    {
        var files = new List<string>();
        if (!File.Exists(filename))
            return files;

        using var archive = ZipFile.OpenRead(filename);
        foreach (var entry in archive.Entries)
        {
            // Skip "folders" in case the entry name refers to one
            if (entry.FullName.EndsWith('/'))
                continue;

            // GetTempFileName already creates an empty file, which is why extraction passes
            // overwrite true.
            var tempFile = Path.GetTempFileName();
            entry.ExtractToFile(tempFile, true);
            files.Add(tempFile);
        }

        return files;
    }

    /// <summary>
    /// Removes tokens by value. List.Remove drops only the first match, so a token stored twice
    /// keeps one copy. Iterating a ToList snapshot keeps the loop independent of later changes to
    /// the observable collection. Without a store file nothing happens.
    /// </summary>
    public void RemoveLicences(ObservableCollection<LicenceDetails> licenceDetails)
    {
        if (File.Exists(_licenceTokenPath))
        {
            var storedTokens = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(_licenceTokenPath), _options);
            foreach (var licence in licenceDetails.ToList())
                storedTokens?.Remove(licence.Token);
            File.WriteAllText(_licenceTokenPath, JsonConvert.SerializeObject(storedTokens, _options));
        }
    }

    /// <summary>
    /// Order matters: clear all flags, grant VisualDemo and the PAX built-in licence, stop if the
    /// time check fails or no store exists, then apply each valid token. Finally, grant the
    /// built-ins again so no token can switch them off.
    /// </summary>
    public void CheckLicences(DeviceBase device)
    {
        // Results from the previous device are dropped before the new check.
        _licencesForOtherDevices.Clear();
        _checkedDevice = DescribeDevice(device.SerialNumber, device.HardwareId);

        // Maps a module ID string to an action that sets that module's flag. Keys use
        // Guid.ToString(), lowercase with hyphens, and lookups are ordinal, so a ModuleID claim
        // must match that text exactly.
        var features = new Dictionary<string, Action<bool>>();
        foreach (var name in Enum.GetValues<AesthetixModuleNames>())
        {
            // None and VisualDemo get no key, so no token can change them through the map.
            if (name is AesthetixModuleNames.None or AesthetixModuleNames.VisualDemo)
                continue;
            // The action captures this copy and looks the module up again each time it runs.
            var moduleNameClosure = name;
            features[aesthetixModuleService.GetModule(moduleNameClosure).Guid.ToString()] =
                val => aesthetixModuleService.GetModule(moduleNameClosure).IsLicenceValid = val;
        }

        // One TAMS ID switches HighGloss and LowGloss together.
        features[TamsModuleIds.Tams.ToString()] = val =>
        {
            tamsModuleService.GetModule(TamsModuleNames.HighGloss).IsLicenceValid = val;
            tamsModuleService.GetModule(TamsModuleNames.LowGloss).IsLicenceValid = val;
        };

        // Clearing first means a token removed since the last check no longer leaves its module
        // licensed.
        foreach (var module in aesthetixModuleService.AvailableModules)
            module.IsLicenceValid = false;

        foreach (var module in tamsModuleService.AvailableModules)
            module.IsLicenceValid = false;

        // VisualDemo is always licensed, also when no token is stored or the tokens cannot be checked
        aesthetixModuleService.GetModule(AesthetixModuleNames.VisualDemo).IsLicenceValid = true;
        tamsModuleService.GetModule(TamsModuleNames.VisualDemo).IsLicenceValid = true;

        // A serial starting with "PAX" grants SurfaceBrilliance through the map. If that module's
        // key is missing, only a warning is logged.
        if (device.SerialNumber?.StartsWith("PAX") == true)
        {
            if (features.TryGetValue(aesthetixModuleService.GetModule(AesthetixModuleNames.SurfaceBrilliance).Guid.ToString(), out var featureAction))
            {
                // PAX devices have a built-in licence
                featureAction(true);
            }
            else
            {
                RLog.Warning("PAX device licences failed to enable.");
            }
        }

        // If the time check reports tampering or throws, the method returns with only the built-in
        // licences granted. A toast appears only in the first case, and the state log at the end
        // is skipped.
        try
        {
            //// check if system time is set to prevent tampering
            if (AuthService.IsSystemTimeTampered())
            {
                ToasterService.Instance.AddToast(new ToastBase("LOC_Warning", "LOC_Error_Licence_Verification_Time"));
                return;
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Checking System Time has thrown a discrepancy.");
            return;
        }

        //// no licence file, nothing to do
        if (!File.Exists(_licenceTokenPath))
            return;

        // Przeliczenia z tokena zawsze — odświeży się tylko unieważnienia.
        LicencePlatformService.Instance.SyncRevocationsInBackground();

        try
        {
            // Any exception in this block, e.g. corrupt JSON, goes to the catch below. Flags keep
            // whatever the loop had set so far, and the state log still runs.
            var tokens = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(_licenceTokenPath), _options);
            if (tokens is null)
                return;
            foreach (var token in tokens)
            {
                var authService = new AuthService(aesthetixModuleService, tamsModuleService);
                // Invalid tokens are logged through LicenceValidator.Describe, not as raw text,
                // and skipped.
                var tokenStatus = authService.IsTokenValid(token);
                if (tokenStatus != TokenStatus.Valid)
                {
                    RLog.Info("Invalid token ({tokenStatus}): {token}", tokenStatus,
                        LicenceValidator.Describe(token));
                    continue;
                }

                var claims = authService.GetTokenClaims(token).ToList();

                // Unieważniony kod licencyjny — tak samo jak token nieaktywowany.
                // Bez tego wieczna licencja pozostaje aktywna gdy serwer odrzucił kod.
                var revokedTokenIdentifier = claims.FirstOrDefault(e => e.Type.Equals("TokenIdentifier"))?.Value;
                // Uses the TokenIdentifier claim, which may be null. A revoked token is skipped
                // like an invalid one, so its module stays unlicensed.
                if (LicencePlatformService.Instance.IsRevoked(revokedTokenIdentifier))
                {
                    RLog.Info("Token revoked by the licence platform: {token}", LicenceValidator.Describe(token));
                    continue;
                }

                // Either claim spelling is accepted. Only version "1" fills the module and feature
                // fields. Any other version leaves them null and ends at the unrecognized warning,
                // unless it is locked to another device.
                var tokenVersion = claims.FirstOrDefault(e =>
                    e.Type.Equals("TokenVersion") || e.Type.Equals("Token_Version"))?.Value;

                string? moduleId = null;
                bool? moduleValue = null;
                string? featureId = null;

                if (tokenVersion == "1")
                {
                    moduleId = claims.FirstOrDefault(e => e.Type.Equals("ModuleID"))?.Value;
                    // Convert.ToBoolean gives false for a missing claim, parses "true"/"false"
                    // case-insensitively, and throws FormatException on other text. That aborts
                    // the whole token loop into the catch.
                    moduleValue = Convert.ToBoolean(claims.FirstOrDefault(e => e.Type.Equals("ModuleValue"))?.Value);
                    featureId = claims.FirstOrDefault(e => e.Type.Equals("FeatureID"))?.Value;
                }

                // A missing IsDeviceLocked claim means the token applies to any device.
                var isDeviceLocked = Convert.ToBoolean(claims.FirstOrDefault(e => e.Type.Equals("IsDeviceLocked"))?.Value);
                if (isDeviceLocked)
                {
                    // The token is skipped only when neither claim matches the device; an empty
                    // claim never matches. For example, DeviceID "H1", no DeviceSn and a device
                    // with hardware ID "H2" gives a skip, recorded for that module.
                    var claimHardwareId = claims.FirstOrDefault(e => e.Type.Equals("DeviceID"))?.Value;
                    var claimSerialNumber = claims.FirstOrDefault(e => e.Type.Equals("DeviceSn"))?.Value;
                    // Treat as locked for this device if it matches either identifier
                    if ((string.IsNullOrEmpty(claimHardwareId) || claimHardwareId != device.HardwareId) && (string.IsNullOrEmpty(claimSerialNumber) || claimSerialNumber != device.SerialNumber))
                    {
                        RememberLicenceForOtherDevice(moduleId, claimSerialNumber, claimHardwareId);
                        continue;
                    }
                }

                // A FeatureID unknown to FeatureFlags is logged as a warning. A known one is
                // skipped silently on the next check. Feature tokens never change module flags
                // here; the Insiders methods read them.
                if (!string.IsNullOrEmpty(featureId) && !FeatureFlags.Exists(featureId))
                {
                    RLog.Warning("Unrecognized or invalid feature license: {token}", LicenceValidator.Describe(token));
                    continue;
                }

                if (!string.IsNullOrEmpty(featureId) && FeatureFlags.Exists(featureId))
                    continue;

                // Tokens apply in file order, so a later token for the same module overrides an
                // earlier one. For example, [A true, A false] leaves A unlicensed.
                if (!string.IsNullOrEmpty(moduleId) && moduleValue.HasValue &&
                    features.TryGetValue(moduleId, out var fkt))
                {
                    fkt(moduleValue.Value);
                    continue;
                }

                RLog.Warning("Unrecognized or invalid license: {token}", LicenceValidator.Describe(token));
            }

            // Granted again after all tokens so a ModuleValue of false cannot switch off the
            // built-in licences.
            if (device.SerialNumber is not null && device.SerialNumber.StartsWith("PAX"))
                (aesthetixModuleService.GetModule(AesthetixModuleNames.SurfaceBrilliance)).IsLicenceValid = true;

            (aesthetixModuleService.GetModule(AesthetixModuleNames.VisualDemo)).IsLicenceValid = true;
            (tamsModuleService.GetModule(TamsModuleNames.VisualDemo)).IsLicenceValid = true;
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Applying the licences failed.");
            dialogService.ShowMessageBox("LOC_Information", "LOC_No_Licences_Present", MessageBoxImage.Information);
        }

        // log licence states
        foreach (var name in Enum.GetValues<AesthetixModuleNames>())
        {
            if (name is AesthetixModuleNames.None or AesthetixModuleNames.VisualDemo)
                continue;
            RLog.Info("Module license {module}: {active}", name, aesthetixModuleService.GetModule(name).IsLicenceValid ? "true" : "false");
        }
        //Tams
        var tamsModule = tamsModuleService.GetModuleById(TamsModuleIds.HighGloss);
        RLog.Info("Module license TAMS (HighGloss/LowGloss): {active}", tamsModule is not null && tamsModule.IsLicenceValid ? "true" : "false");
    }

    /// <summary>
    /// Only meaningful after CheckLicences: it reads the map that call filled. Returns null for an
    /// empty ID or a module with no recorded target devices.
    /// </summary>
    public ForeignModuleLicence? GetLicenceForOtherDevice(string moduleId)
    {
        if (string.IsNullOrEmpty(moduleId) || !_licencesForOtherDevices.TryGetValue(moduleId, out var targets) || targets.Count == 0)
            return null;
        return new ForeignModuleLicence(targets, _checkedDevice);
    }

    /// <summary>
    /// Every skip is logged, but only tokens with a ModuleID are remembered. Each target device
    /// description is listed once per module.
    /// </summary>
    private void RememberLicenceForOtherDevice(string? moduleId, string? serialNumber, string? hardwareId)
    {
        var target = DescribeDevice(serialNumber, hardwareId);
        RLog.Warning("Skipping licence for module {ModuleId}: locked to {Target}, connected is {Connected}.",
            moduleId ?? "(unknown)", target, _checkedDevice);

        if (string.IsNullOrEmpty(moduleId))
            return;
        if (!_licencesForOtherDevices.TryGetValue(moduleId, out var targets))
            _licencesForOtherDevices[moduleId] = targets = [];
        if (!targets.Contains(target))
            targets.Add(target);
    }

    /// <summary>
    /// Whitespace-only values count as missing. For example, (" ", "HW7") gives "HW7", and (null,
    /// null) gives "unknown".
    /// </summary>
    private static string DescribeDevice(string? serialNumber, string? hardwareId)
    {
        if (!string.IsNullOrWhiteSpace(serialNumber))
            return serialNumber;
        return !string.IsNullOrWhiteSpace(hardwareId) ? hardwareId : "unknown";
    }

    /// <summary>
    /// Reads the flags last set by CheckLicences, not the store. Text that is not a GUID returns
    /// false. Aesthetix modules are checked first, then TAMS, and an unknown ID returns false.
    /// </summary>
    public bool HasLicense(string guid)
    {
        if (!Guid.TryParse(guid, out var moduleId))
            return false;

        var aesthetixModule = aesthetixModuleService.GetModuleById(moduleId);
        if (aesthetixModule is null)
            return tamsModuleService.GetModuleById(moduleId)?.IsLicenceValid ?? false;

        return aesthetixModule.IsLicenceValid;
    }

    /// <summary>
    /// Returns every parsed licence, newest expiry first, plus a curated list holding one per
    /// group. With showInvalid false, tokens failing IsTokenValid are dropped. Revoked tokens stay
    /// but get isValid false. Any exception, e.g. a non-numeric exp claim, returns two empty lists.
    /// </summary>
    public (List<LicenceDetails>, List<LicenceDetails>) GetStoredLicences(bool showInvalid)
    {
        try
        {
            if (!File.Exists(_licenceTokenPath))
                return ([], []);

            var licences =
                (from token in JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(_licenceTokenPath), _options)!
                 let authService = new AuthService(aesthetixModuleService, tamsModuleService)
                 let signatureValid = authService.IsTokenValid(token) == TokenStatus.Valid
                 where signatureValid || showInvalid
                 let claims = authService.GetTokenClaims(token).ToList()
                 let tokenType = claims.FirstOrDefault(e => e.Type.Equals("TokenType"))?.Value ?? claims.FirstOrDefault(e => e.Type.Equals("Token_Type"))?.Value
                 let tokenIdentifier = claims.FirstOrDefault(e => e.Type.Equals("TokenIdentifier"))?.Value ?? ""
                 // Unieważniony kod = wpis nieaktywny na liście
                 let isValid = signatureValid && !LicencePlatformService.Instance.IsRevoked(tokenIdentifier)
                 let name = authService.GetTokenName(claims, null)
                 let validUntilValue = claims.FirstOrDefault(e => e.Type.Equals("exp"))?.Value
                 let moduleFeatureId = claims.FirstOrDefault(e => e.Type.Equals("ModuleID"))?.Value ?? claims.FirstOrDefault(e => e.Type.Equals("FeatureID"))?.Value ?? ""
                 let deviceSerialNumber = claims.FirstOrDefault(e => e.Type.Equals("DeviceSn"))?.Value ?? ""
                 let deviceHardwareId = claims.FirstOrDefault(e => e.Type.Equals("DeviceID"))?.Value ?? ""
                 let hostId = claims.FirstOrDefault(e => e.Type.Equals("HostID"))?.Value ?? ""
                 where name is not null && tokenType is not null && validUntilValue is not null
                 select new LicenceDetails(tokenType, tokenIdentifier, name, moduleFeatureId,
                     deviceSerialNumber, deviceHardwareId, hostId,
                     DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(validUntilValue)).UtcDateTime, isValid, token)
                into licence
                 orderby licence.ValidUntilLocal descending
                 select licence).ToList();

            // Curate list for UI by grouping licences with same module, device, and host and select the one with the latest expiration date
            var curatedLicences = licences.GroupBy(
                    l => new { l.ModuleId, l.SerialNumber, l.HardwareId, l.HostId })
                .Select(g => g.OrderByDescending(l => l.ValidUntilLocal).First())
                .ToList();

            // In the filtered list mark licences that are redundant (another one for the same module/device/host with a later date)
            foreach (var licence in licences)
                licence.IsRedundant = licences.Any(l =>
                    l.ModuleId == licence.ModuleId &&
                    l.SerialNumber == licence.SerialNumber &&
                    l.HardwareId == licence.HardwareId &&
                    l.HostId == licence.HostId &&
                    l.ValidUntilLocal > licence.ValidUntilLocal);

            return (licences, curatedLicences);
        }
        catch (Exception e)
        {
            RLog.Error(e, "Loading the licences failed.");
            return ([], []);
        }
    }

    /// <summary>
    /// Rewrites the store with one token per (module or feature ID, serial, hardware ID, host),
    /// keeping the latest exp. Duplicates, tokens whose claims cannot be read, and tokens lacking
    /// an ID or a numeric exp are dropped. IsTokenValid is not called here.
    /// </summary>
    public void CurateStoredLicences()
    {
        if (!File.Exists(_licenceTokenPath))
            return;

        var tokenList = (JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(_licenceTokenPath), _options) ?? []).Distinct().ToList();
        var authService = new AuthService(aesthetixModuleService, tamsModuleService);

        var curated = new List<(string token, string moduleFeatureId, string deviceSerial, string deviceHardwareId, string hostId, long? exp)>();
        foreach (var token in tokenList)
        {
            List<Claim> claims;
            try
            {
                claims = authService.GetTokenClaims(token).ToList();
            }
            catch (Exception e)
            {
                RLog.Warning(e, "Licence token is corrupted or not parseable; skipped.");
                continue;
            }
            var tokenType = claims.FirstOrDefault(e => e.Type.Equals("TokenType"))?.Value;
            // Feature tokens group by FeatureID, all other types by ModuleID.
            var moduleFeatureId = tokenType == "Feature"
                ? claims.FirstOrDefault(e => e.Type.Equals("FeatureID"))?.Value
                : claims.FirstOrDefault(e => e.Type.Equals("ModuleID"))?.Value;
            var validUntilValue = claims.FirstOrDefault(e => e.Type.Equals("exp"))?.Value;
            long? exp = null;
            // A non-numeric exp leaves exp null, so the token is dropped from the store.
            if (validUntilValue is not null && long.TryParse(validUntilValue, out var expVal))
                exp = expVal;
            var deviceSerial = claims.FirstOrDefault(e => e.Type.Equals("DeviceSn"))?.Value ?? "";
            var deviceHardwareId = claims.FirstOrDefault(e => e.Type.Equals("DeviceID"))?.Value ?? "";
            var hostId = claims.FirstOrDefault(e => e.Type.Equals("HostID"))?.Value ?? "";

            if (moduleFeatureId is not null && exp is not null)
                curated.Add((token, moduleFeatureId, deviceSerial, deviceHardwareId, hostId, exp));
        }

        // One licence per (module/feature + device + host) with the latest expiry
        var curatedTokens = curated
            .GroupBy(l => new { l.moduleFeatureId, l.deviceSerial, l.deviceHardwareId, l.hostId })
            .Select(g => g.OrderByDescending(l => l.exp).First().token)
            .ToHashSet();

        // Distinct ran earlier, so extra copies of a kept token are removed from the file without
        // a log line.
        var removed = tokenList.Except(curatedTokens).ToList();
        foreach (var token in removed)
        {
            RLog.Info("Removed expired/invalid licence: {licence}", LicenceValidator.Describe(token));
        }
        File.WriteAllText(_licenceTokenPath, JsonConvert.SerializeObject(curatedTokens, _options));
    }

    /// <summary>
    /// HasLicense reads the same flags CheckLicences just set, so the reassignment keeps them and
    /// collects the licensed modules.
    /// </summary>
    public IEnumerable<AesthetixModule> GetLicensedModulesForAesthetixDevice(AesthetixDevice device)
    {
        CheckLicences(device);
        var validModules = new List<AesthetixModule>();

        //// check for modules that have a valid licence
        foreach (var availableModule in aesthetixModuleService.AvailableModules)
        {
            availableModule.IsLicenceValid = HasLicense(availableModule.Guid.ToString());
            if (availableModule.IsLicenceValid)
                validModules.Add(availableModule);
        }

        return validModules;
    }

    public IEnumerable<TamsModule> GetLicensedModulesForTamsDevice(TamsDeviceAdaptor device)
    {
        // The device is checked first so the TAMS flags match it before filtering.
        CheckLicences(device);

        return tamsModuleService.AvailableModules.Where(m => m.IsLicenceValid).ToList();
    }

    /// <summary>
    /// Returns true at the first valid Feature token whose FeatureID is the generic ID or maps to
    /// an Insiders feature. Device lock claims are not checked here. A tampered clock, a missing
    /// store or an exception gives false.
    /// </summary>
    public bool HasInsidersLicense()
    {
        if (!File.Exists(_licenceTokenPath))
            return false;

        try
        {
            //// check if system time is set to prevent tampering
            if (AuthService.IsSystemTimeTampered())
                return false;

            var tokens = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(_licenceTokenPath), _options);
            if (tokens is null)
                return false;

            var authService = new AuthService(aesthetixModuleService, tamsModuleService);

            foreach (var token in tokens)
            {
                var tokenStatus = authService.IsTokenValid(token);
                if (tokenStatus != TokenStatus.Valid)
                    continue;

                var claims = authService.GetTokenClaims(token).ToList();
                var tokenType = claims.FirstOrDefault(e => e.Type.Equals("TokenType"))?.Value;
                
                // Check if it's a Feature token
                if (tokenType != "Feature")
                    continue;

                // Insiders Workbench (generic) allows access regardless of device lock status
                var featureId = claims.FirstOrDefault(e => e.Type.Equals("FeatureID"))?.Value;
                // The generic ID is matched before the metadata lookup.
                if (featureId == "cb9f9af5-a94b-4093-8c3a-36c1298d1495") // Insiders Workbench (generic)
                {
                    return true;
                }

                // Check if this is an Insiders feature
                if (FeatureFlags.InsidersMetadata.GuidToFeature.TryGetValue(featureId ?? "", out var featureName) &&
                    FeatureFlags.InsidersMetadata.IsInsidersFeature(featureName))
                {
                    return true; // Found a valid Insiders license
                }
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Error checking for Insiders license");
        }

        return false;
    }

    /// <summary>
    /// Collects Insiders feature names from valid Feature tokens. The generic ID adds every
    /// Insiders feature. A device-locked token counts only when
    /// IsLockedLicenceForCurrentHostOrDevice accepts it. A tampered clock, a missing store or an
    /// exception returns what was collected so far.
    /// </summary>
    public HashSet<string> GetLicensedInsidersFeatures(DeviceBase device)
    {
        var licensedFeatures = new HashSet<string>();

        if (!File.Exists(_licenceTokenPath))
            return licensedFeatures;

        try
        {
            //// check if system time is set to prevent tampering
            if (AuthService.IsSystemTimeTampered())
                return licensedFeatures;

            var tokens = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(_licenceTokenPath), _options);
            if (tokens is null)
                return licensedFeatures;

            var authService = new AuthService(aesthetixModuleService, tamsModuleService);

            foreach (var token in tokens)
            {
                var tokenStatus = authService.IsTokenValid(token);
                if (tokenStatus != TokenStatus.Valid)
                    continue;

                var claims = authService.GetTokenClaims(token).ToList();
                var tokenType = claims.FirstOrDefault(e => e.Type.Equals("TokenType"))?.Value;
                
                // Check if it's a Feature token
                if (tokenType != "Feature")
                    continue;

                // A missing claim reads as false, so the token is treated as unlocked and valid
                // for any device.
                var isDeviceLocked = Convert.ToBoolean(claims.FirstOrDefault(e => e.Type.Equals("IsDeviceLocked"))?.Value);

                // Check if device matches (only for locked licenses)
                // Locked: only valid for matching device
                // Non-locked (Insiders Workbench): valid for all devices
                if (isDeviceLocked && !IsLockedLicenceForCurrentHostOrDevice(claims, device))
                    continue;

                var featureId = claims.FirstOrDefault(e => e.Type.Equals("FeatureID"))?.Value;
                
                // Insiders Workbench (generic) unlocks ALL Insiders features
                if (featureId == "cb9f9af5-a94b-4093-8c3a-36c1298d1495") // Insiders Workbench (generic)
                {
                    foreach(var feature in FeatureFlags.InsidersMetadata.InsidersFeatures)
                        licensedFeatures.Add(feature);
                    continue;
                }

                // Check if this is an Insiders feature
                if (FeatureFlags.InsidersMetadata.GuidToFeature.TryGetValue(featureId ?? "", out var featureName) &&
                    FeatureFlags.InsidersMetadata.IsInsidersFeature(featureName))
                {
                    licensedFeatures.Add(featureName);
                }
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Error getting licensed Insiders features");
        }

        return licensedFeatures;
    }

    /// <summary>
    /// A HostID equal to this client's ID is enough, even with no device. Otherwise a non-empty
    /// DeviceID or DeviceSn must equal the device's value. Unlike CheckLicences, host binding
    /// counts here.
    /// </summary>
    private static bool IsLockedLicenceForCurrentHostOrDevice(List<Claim> claims, DeviceBase? device)
    {
        var hostId = claims.FirstOrDefault(e => e.Type.Equals("HostID"))?.Value;
        if (!string.IsNullOrEmpty(hostId) && hostId == AppHelpers.ClientId)
            return true;

        if (device is null)
            return false;

        var claimHardwareId = claims.FirstOrDefault(e => e.Type.Equals("DeviceID"))?.Value;
        var claimSerialNumber = claims.FirstOrDefault(e => e.Type.Equals("DeviceSn"))?.Value;
        return (!string.IsNullOrEmpty(claimHardwareId) && claimHardwareId == device.HardwareId) ||
               (!string.IsNullOrEmpty(claimSerialNumber) && claimSerialNumber == device.SerialNumber);
    }
}
