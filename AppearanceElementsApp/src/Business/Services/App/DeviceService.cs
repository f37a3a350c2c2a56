/*
 * Keeps the favourite device list and the device connections behind it. TAMS and ID devices are
 * found through SDK scans keyed by a device-class string. Aesthetix devices are obtained by
 * shutting down and restarting a kernel process. RefreshFavouriteDeviceList splits the favourites
 * by type and refreshes each group on its own thread-pool task. Every scan start and stop goes
 * through one semaphore and the per-type active-scan fields. Every Aesthetix acquire goes through
 * a second semaphore plus a lock-guarded cancellation source, which lets ShutdownAll or a forced
 * restart abort an acquire that is still running. UI-bound properties are set through the WPF
 * dispatcher.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.Sdk.Devices.Id.Business;
using Jalsavo.Sdk.Devices.Id.Business.AcquisitionStrategies;
using Jalsavo.Sdk.Devices.Tams.Business;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AppearanceElementsApp.Business.Services.App;

public partial class DeviceService : ObservableObject
{
    #region Fields

    // ------- DEVICES -------

    private const string _deviceSettingsFileName = "Device_Settings.json";

    // Lock guarding the singleton instance.
    private static readonly Lock _lock = new();

    /// <summary>
    /// Static initializers run in text order, so the folder path must stay declared above the full
    /// path that combines it with the file name.
    /// </summary>
    private static readonly string _deviceSettingsFolderPath = AppService.SettingsPath;
    private static readonly string _deviceSettingsFullPath = Path.Combine(_deviceSettingsFolderPath, _deviceSettingsFileName);

    // Observable collections to store favourite devices
    [ObservableProperty]
    private ObservableCollection<DeviceBase> _favouriteDeviceList = [];

    // Whether or not favourite devices are being refreshed
    [ObservableProperty]
    bool _isFavouriteDeviceListRefreshing = false;

    /// <summary>
    /// True only while GetAvailableAesthetixDevice is shutting down and restarting the kernel; its
    /// finally block clears it.
    /// </summary>
    [ObservableProperty]
    bool _isAesthetixRefreshing = false;
    
    // Whether or not Id devices are being refreshed
    [ObservableProperty]
    bool _isIdRefreshing = false;

    // Current device
    [ObservableProperty]
    DeviceBase _currentDevice;

    // Current Aesthetix device
    [ObservableProperty]
    AesthetixDevice _currentAesthetixDevice;

    // Active scans per scan-based device type
    private ActiveDeviceScan _activeTamsScan;
    /// <summary>
    /// One slot per scan-based type. They are only read and written through GetActiveScan and
    /// SetActiveScan, and those calls happen while _scanGate is held.
    /// </summary>
    private ActiveDeviceScan _activeIdInlineScan;
    private ActiveDeviceScan _activeIdMiniScan;
    private ActiveDeviceScan _activeIdMockScan;

    // Single-flight gate for starting and stopping scans.
    private readonly SemaphoreSlim _scanGate = new(1, 1);
    // Dedicated gate for Aesthetix-only kernel acquire; cancellation lets a shutdown
    // abort an in-flight acquire instead of completing it.
    private readonly SemaphoreSlim _aesthetixKernelGate = new(1, 1);
    /// <summary>
    /// Guards _aesthetixAcquireCts and _inFlightAesthetixDevice. Readers copy both under this lock
    /// and act on the copies outside it.
    /// </summary>
    private readonly Lock _aesthetixAcquireLock = new();
    /// <summary>
    /// Non-null only while an acquire is between publishing its source and its finally block.
    /// </summary>
    private CancellationTokenSource? _aesthetixAcquireCts;
    /// <summary>
    /// The device being started by the current acquire. CancelInFlightAesthetixAcquire uses it to
    /// stop communications and kill the kernel process.
    /// </summary>
    private AesthetixDevice? _inFlightAesthetixDevice;
    /// <summary>
    /// Set only by ShutdownAll and never cleared in this class. Once it is set,
    /// GetAvailableAesthetixDevice returns null and the favourite Aesthetix loop stops. Volatile
    /// makes the flag visible to worker threads without taking a lock.
    /// </summary>
    private volatile bool _isShuttingDown;

    // Dialog service, resolved on construction
    private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();

    #endregion Fields


    /// <summary>
    /// Matches seven digits at the end of the string. There is no start anchor, so any prefix
    /// before the last seven digits still passes.
    /// </summary>
    [GeneratedRegex(@"\d{7}$", RegexOptions.IgnoreCase, "en-GB")]
    private static partial Regex TamsNumberOnlySerialNumberRegex();

    /// <summary>
    /// Matches every run of whitespace, so replacing the matches with an empty string removes all
    /// spaces, tabs and line breaks.
    /// </summary>
    [GeneratedRegex(@"\s+")]
    private static partial Regex RemoveWhiteSpaceRegex();


    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static DeviceService Instance
    {
        get
        {
            lock (_lock)
            {
                // The first read runs the constructor, which resolves the SDK services and
                // registers the device classes.
                return field ??= new();
            }
        }
    }

    /// <summary>
    /// Replaces the three SDK services held by CommsService.Instance with freshly resolved and
    /// registered ones. Any code that reads CommsService before the first construction therefore
    /// sees the earlier values.
    /// </summary>
    public DeviceService()
    {
        (CommsService.Instance.Scan,
            CommsService.Instance.Devices,
            CommsService.Instance.Command) = CreateScanner();
        
        // Aesthetix devices are handled directly without SDK scanning
    }

    /// <summary>
    /// Must be called on the UI thread, because it changes the bound observable collection
    /// directly. GetTamsDevice therefore calls it through the dispatcher.
    /// </summary>
    [Log]
    public void AddFavouriteDevice(DeviceBase device)
    {
        // Duplicate detection compares serial numbers with ordinal, case-sensitive equality. Only
        // an exact repeat of the serial is rejected.
        if (FavouriteDeviceList.Any(d => d.SerialNumber == device.SerialNumber))
        {
            // Already on list
            return;
        }

        FavouriteDeviceList.Add(device);
    }

    /// <summary>
    /// The device is shut down before it leaves the list. ShutdownDevice acts only on Online or
    /// Warning devices, so an offline device is simply removed.
    /// </summary>
    [Log]
    public async Task RemoveFavouriteDevice(DeviceBase device)
    {
        // Awaited first so that a failing shutdown throws before the removal, which leaves the
        // device in the list.
        await ShutdownDevice(device);
        FavouriteDeviceList.Remove(device);
    }

    [Log]
    public async Task RefreshFavouriteDeviceList()
    {
        // A call made while another refresh is running returns at once instead of queuing.
        if (IsFavouriteDeviceListRefreshing)
        {
            RLog.Info("Favourite device refresh already in progress, skipping.");
            return;
        }

        // Declared outside the try block so the local refresh functions below can capture it.
        List<DeviceBase> favouriteDevices = [];

        try
        {
            // The flag is raised before the tasks start and is cleared in finally, so a throwing
            // group still releases the guard.
            IsFavouriteDeviceListRefreshing = true;

            // Take a snapshot so we iterate over a stable collection while we mutate properties
            favouriteDevices = FavouriteDeviceList.ToList();

            // The four groups run at the same time on thread-pool threads. Inside a group the
            // devices are refreshed one after another, so each probe's scan replaces the one
            // before it for that device type.
            var tamsTask = Task.Run(RefreshFavouriteTams);
            var inlineTask = Task.Run(RefreshFavouriteIdInline);
            var miniTask = Task.Run(RefreshFavouriteIdMini);
            var aesthetixTask = Task.Run(RefreshFavouriteAesthetix);

            // ConfigureAwait(false) means the finally block may run on a worker thread.
            await Task.WhenAll(tamsTask, aesthetixTask, inlineTask, miniTask).ConfigureAwait(false);
        }
        finally
        {
            IsFavouriteDeviceListRefreshing = false;
        }

        // Shuts down each TAMS favourite, marks it Refreshing and probes it with a serial-filtered
        // scan. The resulting network status and identifier are applied on the UI thread.
        async Task RefreshFavouriteTams()
        {
            var tamsDevices = favouriteDevices
                .OfType<TamsDeviceAdaptor>()
                .Where(d => d.SerialNumber != null)
                .ToList();

            foreach (var tamsDevice in tamsDevices)
            {
                try
                {
                    // The device is shut down before its status is reset, so the reset is not
                    // followed by state changes from a connection that is still live.
                    await tamsDevice.Shutdown();
                    tamsDevice.ResetStatus();
                    tamsDevice.Status = DeviceStatus.Refreshing;

                    // The probe starts a TAMS scan filtered on this serial and reads the
                    // available-device list right away. The scan stays active until the next probe
                    // of this type replaces it.
                    var (identifier, isOnline) = await IsDeviceOnline(tamsDevice.SerialNumber, DeviceType.Tams).ConfigureAwait(false);

                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        tamsDevice.NetworkStatus = isOnline ? StatusMessage.Online : StatusMessage.Offline;
                        // A device that is not found returns a null identifier. In that case the
                        // identifier already on the favourite is kept rather than cleared.
                        if (!string.IsNullOrEmpty(identifier))
                            tamsDevice.Identifier = identifier;
                    });
                }
                catch (Exception ex)
                {
                    // A failure only affects this device. The loop carries on with the rest of the
                    // group.
                    RLog.Error(ex, $"Refreshing TAMS favourite {tamsDevice.SerialNumber} failed.");
                    tamsDevice.NetworkStatus = StatusMessage.Offline;
                }
            }
        }

        // Same sequence as the TAMS refresh, filtered to ID devices of the IdInline type. It also
        // reports whether a configuration file path has been saved.
        async Task RefreshFavouriteIdInline()
        {
            var inlineDevices = favouriteDevices
                .OfType<IdDeviceAdaptor>()
                .Where(d => d.Type == DeviceType.IdInline)
                .Where(d => d.SerialNumber != null)
                .ToList();

            foreach (var inlineDevice in inlineDevices)
            {
                try
                {
                    await inlineDevice.Shutdown();
                    inlineDevice.ResetStatus();
                    inlineDevice.Status = DeviceStatus.Refreshing;

                    var (identifier, isOnline) = await IsDeviceOnline(inlineDevice.SerialNumber, DeviceType.IdInline).ConfigureAwait(false);
                    // Worked out on the worker thread and captured, so the dispatcher callback
                    // below only assigns values.
                    var hasConfig = inlineDevice.HasSavedConfigFilePath();
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        inlineDevice.ConfigStatus = hasConfig ? StatusMessage.Connected : StatusMessage.Disconnected;
                        inlineDevice.NetworkStatus = isOnline ? StatusMessage.Online : StatusMessage.Offline;
                        if (!string.IsNullOrEmpty(identifier))
                            inlineDevice.Identifier = identifier;
                    });
                }
                catch (Exception ex)
                {
                    RLog.Error(ex, $"Refreshing ID Inline favourite {inlineDevice.SerialNumber} failed.");
                    inlineDevice.NetworkStatus = StatusMessage.Offline;
                }
            }
        }

        // Same sequence as the inline refresh, filtered to ID devices of the IdMini type.
        async Task RefreshFavouriteIdMini()
        {
            var miniDevices = favouriteDevices
                .OfType<IdDeviceAdaptor>()
                .Where(d => d.Type == DeviceType.IdMini)
                .Where(d => d.SerialNumber != null)
                .ToList();

            foreach (var miniDevice in miniDevices)
            {
                try
                {
                    await miniDevice.Shutdown();
                    miniDevice.ResetStatus();
                    miniDevice.Status = DeviceStatus.Refreshing;

                    var (identifier, isOnline) = await IsDeviceOnline(miniDevice.SerialNumber, DeviceType.IdMini).ConfigureAwait(false);
                    var hasConfig = miniDevice.HasSavedConfigFilePath();
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        miniDevice.ConfigStatus = hasConfig ? StatusMessage.Connected : StatusMessage.Disconnected;
                        miniDevice.NetworkStatus = isOnline ? StatusMessage.Online : StatusMessage.Offline;
                        if (!string.IsNullOrEmpty(identifier))
                            miniDevice.Identifier = identifier;
                    });
                }
                catch (Exception ex)
                {
                    RLog.Error(ex, $"Refreshing ID Mini favourite {miniDevice.SerialNumber} failed.");
                    miniDevice.NetworkStatus = StatusMessage.Offline;
                }
            }
        }

        // Resets every Aesthetix favourite up front. It then acquires the kernel at most once and
        // marks favourites Online when their serial matches the serial of the device that was
        // obtained.
        async Task RefreshFavouriteAesthetix()
        {
            var aesthetixDevices = favouriteDevices
                .OfType<AesthetixDevice>()
                .Where(d => d.SerialNumber != null)
                .ToList();

            foreach (var aesthetixDevice in aesthetixDevices)
            {
                // All devices are reset together before any acquire, so every one shows Refreshing
                // while the single kernel restart runs.
                aesthetixDevice.ResetStatus();
                aesthetixDevice.Status = DeviceStatus.Refreshing;
            }

            // Single-flight invariant (RD-2014): all Aesthetix devices share one upstream
            // connection, so only one kernel acquire is started for the whole favourite list.
            bool singleFlight = false;
            // Holds the serial of the device obtained by the first successful acquire. It stays
            // null when every attempt fails, which marks every device Offline.
            string? identifier = null;
            foreach (var aesthetixDevice in aesthetixDevices)
            {
                CancellationTokenSource? acquireCts;
                // The source is read under the acquire lock because GetAvailableAesthetixDevice
                // replaces and clears it from another thread.
                lock (_aesthetixAcquireLock)
                {
                    acquireCts = _aesthetixAcquireCts;
                }

                // Stops at the next device once ShutdownAll has run or an acquire has been
                // cancelled. Devices not yet visited keep their Refreshing status.
                if (_isShuttingDown || acquireCts?.IsCancellationRequested == true)
                {
                    RLog.Info("Skipping remaining favourite scan (shutdown or cancellation requested).");
                    break;
                }

                // Only the first device that leads to a current device with a serial number
                // triggers a kernel restart. If an acquire leaves no such device, the next
                // favourite tries again.
                if (!singleFlight)
                {
                    // The result is discarded. The outcome is read from CurrentAesthetixDevice,
                    // which GetAvailableAesthetixDevice sets on success.
                    await IsDeviceOnline(aesthetixDevice.SerialNumber, DeviceType.Aesthetix).ConfigureAwait(false);
                    if (CurrentAesthetixDevice?.SerialNumber != null)
                    {
                        identifier = CurrentAesthetixDevice.SerialNumber;
                        singleFlight = true;
                    }
                }
                else
                {
                    if (CurrentAesthetixDevice != null &&
                        string.Equals(aesthetixDevice.SerialNumber, CurrentAesthetixDevice.SerialNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        // Later favourites whose serial matches the acquired device, ignoring
                        // case, have their list entry swapped for that same device object.
                        ReplaceAesthetixDevice(CurrentAesthetixDevice);
                    }
                }
                
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The comparison here is case-sensitive. The status is set on the first
                    // matching object from the snapshot taken at the start, even if the list entry
                    // has since been replaced.
                    if (identifier != null && identifier == aesthetixDevice.SerialNumber)
                    {
                        var favourite = favouriteDevices
                            .OfType<AesthetixDevice>()
                            .FirstOrDefault(d => d.SerialNumber == aesthetixDevice.SerialNumber);
                        if (favourite != null)
                            favourite.NetworkStatus = StatusMessage.Online;
                    }
                    else
                    {
                        aesthetixDevice.NetworkStatus = StatusMessage.Offline;
                    }
                });
            }
        }
    }


    /// <summary>
    /// Gets or creates the Aesthetix device
    /// </summary>
    [Log]
    public async Task<AesthetixDevice?> GetAvailableAesthetixDevice(bool forceRestart = false)
    {
        // Once shutdown has begun, no new kernel is started.
        if (_isShuttingDown)
            return null;

        if (forceRestart)
        {
            // Cancelling before waiting on the gate lets a forced restart abort the acquire that
            // holds the gate, instead of queuing behind it.
            CancelInFlightAesthetixAcquire();
        }

        // Only one acquire runs at a time. Callers queue here in turn.
        await _aesthetixKernelGate.WaitAsync().ConfigureAwait(false);

        var cts = new CancellationTokenSource();
        lock (_aesthetixAcquireLock)
        {
            // Publishing the source under the lock lets CancelInFlightAesthetixAcquire find and
            // cancel this acquire.
            _aesthetixAcquireCts = cts;
        }

        try
        {
            IsAesthetixRefreshing = true;

            var requestCancellation = cts.Token;

            // Shuts the current device down on a worker thread and waits up to 30,000 ms for the
            // shutdown to finish. If it does not finish, the lambda returns early and the network
            // status is left unchanged. The acquire still goes on to start a new instance.
            await AsyncHelper.RunInThread(() =>
            {
                if (CurrentAesthetixDevice != null)
                {
                    CurrentAesthetixDevice.HardwareStatus = StatusMessage.Unknown;
                    if (CurrentAesthetixDevice.Connected)
                    {
                        RLog.Info("Disconnecting from " + CurrentAesthetixDevice.SerialNumber + "...");
                        CurrentAesthetixDevice.Shutdown();
                    }

                    if (!SpinWait.SpinUntil(() => CurrentAesthetixDevice.ShutdownCompleted, 30000)) //Wait for 30s
                    {
                        RLog.Error(CurrentAesthetixDevice.SerialNumber + " Kernel did not exit process");
                        return;
                    }

                    CurrentAesthetixDevice.NetworkStatus = StatusMessage.Offline;
                }
            }).ConfigureAwait(false);

            // First cancellation point: a cancel that arrives during the shutdown wait stops the
            // acquire before any new kernel is created.
            requestCancellation.ThrowIfCancellationRequested();

            // The new device is built on the UI thread because it is bound to the UI.
            var updatedDevice = await Application.Current.Dispatcher.InvokeAsync(() => new AesthetixDevice());

            lock (_aesthetixAcquireLock)
            {
                // Published so that a cancellation during the start can stop this device's
                // communications and kill its kernel process.
                _inFlightAesthetixDevice = updatedDevice;
            }

            // Returns null when initialization fails or times out. That null then becomes the
            // current device.
            var result = await StartAesthetixInstance(updatedDevice).ConfigureAwait(false);

            // Second cancellation point: a device started while a cancel was pending is discarded,
            // and CurrentAesthetixDevice keeps its previous value.
            requestCancellation.ThrowIfCancellationRequested();

            CurrentAesthetixDevice = result;

            return result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported to the caller as a null result, not as an exception.
            RLog.Info("Aesthetix kernel acquire cancelled (RD-2015).");
            return null;
        }
        finally
        {
            IsAesthetixRefreshing = false;
            lock (_aesthetixAcquireLock)
            {
                // The shared fields are cleared only if they still hold this call's source, so an
                // acquire's cleanup never erases state published by a different acquire.
                if (ReferenceEquals(_aesthetixAcquireCts, cts))
                {
                    _aesthetixAcquireCts = null;
                    _inFlightAesthetixDevice = null;
                }
            }
            // The source is disposed before the gate is released. A cancel that races with this
            // dispose is caught as ObjectDisposedException in CancelInFlightAesthetixAcquire.
            cts.Dispose();
            _aesthetixKernelGate.Release();
        }
    }

    /// <summary>
    /// Cancels the running acquire, stops the in-flight device's communications and kills its
    /// kernel process if it is still running. Each step is attempted even if an earlier one throws.
    /// With no acquire running, it does nothing.
    /// </summary>
    private void CancelInFlightAesthetixAcquire()
    {
        CancellationTokenSource? cts;
        AesthetixDevice? inFlight;
        // Both fields are copied under the lock, and the slow stop and kill calls run outside it
        // so they do not block the acquire's cleanup.
        lock (_aesthetixAcquireLock)
        {
            cts = _aesthetixAcquireCts;
            inFlight = _inFlightAesthetixDevice;
        }

        if (cts == null)
        {
            return;
        }

        RLog.Info("Cancelling in-flight Aesthetix kernel start (RD-2015).");

        try
        {
            cts.Cancel();
        }
        catch (ObjectDisposedException ode)
        {
            RLog.Info(ode, "Cancellation source was already disposed; nothing to cancel.");
        }

        // A cancel during the shutdown phase happens before any new device is published. In that
        // case only the token is cancelled.
        if (inFlight == null)
        {
            return;
        }

        try
        {
            inFlight.Communications.Stop_Communications(true);
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "Stop_Communications threw while cancelling in-flight kernel start.");
        }

        try
        {
            // The kernel process can be null or may already have exited. Only a process that is
            // still running is killed.
            var process = inFlight.KernelProcess;
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "KernelProcess.Kill threw while cancelling in-flight kernel start.");
        }
    }

    /// <summary>
    /// Initializes a device on a worker thread and waits up to 5000 ms for it to report
    /// Initialised. It returns the device when that happens and null otherwise.
    /// </summary>
    [Log]
    public async Task<AesthetixDevice> StartAesthetixInstance(AesthetixDevice device = null)
    {
        // With no device passed in, a new one is created on the UI thread.
        device ??= await Application.Current.Dispatcher.InvokeAsync(() => new AesthetixDevice());

        var result_device = await AsyncHelper.RunInThread<AesthetixDevice>(async () =>
        {
            if (await device.InitializeDevice())
            {
                // A false initialization result skips this wait and returns null. A timeout stops
                // communications and marks the device Offline before returning null.
                if (!SpinWait.SpinUntil(() => device.Initialised, 5000))
                {
                    RLog.Error(device.SerialNumber + " Kernel did not give hardware ID");
                    await device.Communications.Stop_Communications(true);
                    device.Status = DeviceStatus.Offline;
                }
                else
                {
                    device.Status = DeviceStatus.Online;
                    // A device that initialized but reports a camera error is returned with Error
                    // status instead of Online.
                    if (device.CameraStatus is StatusMessage.Error)
                        device.Status = DeviceStatus.Error;

                    return device;
                }
            }

            return null;
        });
        return result_device;
    }

    /// <summary>
    /// Swaps the first Aesthetix favourite whose serial matches, ignoring case, for the given
    /// device. Assigning by index raises a replace notification. A device with no matching entry is
    /// not added.
    /// </summary>
    [Log]
    private void ReplaceAesthetixDevice(AesthetixDevice? updatedDevice)
    {
        if (updatedDevice?.SerialNumber == null)
            return;

        // Invoke blocks the calling worker until the UI thread has finished the swap.
        Application.Current.Dispatcher.Invoke(() =>
        {
            for (int i = 0; i < FavouriteDeviceList.Count; i++)
            {
                if (FavouriteDeviceList[i] is AesthetixDevice existing &&
                    String.Equals(existing.SerialNumber, updatedDevice.SerialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    FavouriteDeviceList[i] = updatedDevice;
                    RLog.Info($"Replaced Aesthetix device with serial {updatedDevice.SerialNumber} in favourites.");
                    break;
                }
            }
        });
    }


    /// <summary>
    /// Normalizes user input to an RTS serial. It strips all whitespace, fixes the case and removes
    /// "RTS" in any letter case, then requires seven trailing digits. For example, " rts 1234567 "
    /// becomes "1234567" and returns "RTS1234567", while "12345" returns null.
    /// </summary>
    [Log]
    public string? DeviceSerialValidation(string? serial)
    {
        var serialNumber = RemoveWhiteSpaceRegex().Replace(serial ?? "", "");

        if (string.IsNullOrEmpty(serialNumber))
        {
            // Null, empty and whitespace-only input all return null.
            return null;
        }

        serialNumber = StringHelpers.ToUpperCamelCase(serialNumber).Replace("RTS", "", StringComparison.OrdinalIgnoreCase);

        // If nothing is left after "RTS" is removed (input "RTS"), the digit check is skipped and
        // "RTS" is returned.
        if (!string.IsNullOrEmpty(serialNumber) && !TamsNumberOnlySerialNumberRegex().IsMatch(serialNumber))
        {
            return null;
        }

        return $"RTS{serialNumber}";
    }

    /// <summary>
    /// These strings are the keys registered in CreateScanner. Both sides must stay identical, or
    /// scans and device matching find nothing.
    /// </summary>
    private static string GetDeviceClass(DeviceType deviceType) => deviceType switch
    {
        DeviceType.Tams => "tams",
        DeviceType.IdInline => "id-inline",
        DeviceType.IdMini => "id-mini",
        DeviceType.IdMock => "id-mock",
        _ => throw new NotSupportedException($"DeviceType '{deviceType}' is not scan-based.")
    };

    /// <summary>
    /// Aesthetix and any other type that is not scan-based return null, so callers see no active
    /// scan for them.
    /// </summary>
    private ActiveDeviceScan? GetActiveScan(DeviceType deviceType) => deviceType switch
    {
        DeviceType.Tams => _activeTamsScan,
        DeviceType.IdInline => _activeIdInlineScan,
        DeviceType.IdMini => _activeIdMiniScan,
        DeviceType.IdMock => _activeIdMockScan,
        _ => null
    };

    /// <summary>
    /// Types that are not scan-based are silently ignored.
    /// </summary>
    private void SetActiveScan(DeviceType deviceType, ActiveDeviceScan? scan)
    {
        switch (deviceType)
        {
            case DeviceType.Tams:
                _activeTamsScan = scan;
                break;
            case DeviceType.IdInline:
                _activeIdInlineScan = scan;
                break;
            case DeviceType.IdMini:
                _activeIdMiniScan = scan;
                break;
            case DeviceType.IdMock:
                _activeIdMockScan = scan;
                break;
        }
    }

    /// <summary>
    /// Starts a scan-based device discovery for the given device type, replacing any active scan
    /// </summary>
    [Log]
    private async Task DiscoverDevices(DeviceType deviceType, string? serial = null)
    {
        // Aesthetix devices are not discovered by scan. GetDeviceClass below would throw for them.
        if (deviceType is DeviceType.Aesthetix)
            return;

        // Runs on a worker thread. The gate serializes this with StopActiveScan so two stop and
        // start sequences for one type cannot interleave.
        await Jalsavo.SeltaVex.Helpers.AsyncHelper.RunInThread(async () =>
        {
            await _scanGate.WaitAsync();
            try
            {
                // Any running scan for this type is stopped before a new one starts, so at most
                // one scan per type is tracked.
                var existingScan = GetActiveScan(deviceType);
                if (existingScan != null)
                {
                    await CommsService.Instance.Scan.StopScan(existingScan.Identifier);
                    SetActiveScan(deviceType, null);
                }

                // A serial filter is added only when the serial is not blank. Otherwise the scan
                // covers the whole device class.
                var startRequest = !string.IsNullOrWhiteSpace(serial)
                    ? new Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities.StartScanRequest
                    {
                        DeviceClass = GetDeviceClass(deviceType),
                        SerialNumberFilter = serial
                    }
                    : new Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities.StartScanRequest
                    {
                        DeviceClass = GetDeviceClass(deviceType)
                    };

                // If starting the scan throws, the slot stays null, the gate is released by
                // finally and the exception reaches the caller.
                var newScan = await CommsService.Instance.Scan.StartScan(startRequest);
                SetActiveScan(deviceType, newScan);
            }
            finally
            {
                _scanGate.Release();
            }
        });
    }

    /// <summary>
    /// Unlike DiscoverDevices, failures here are only logged, which lets callers invoke it from
    /// finally blocks without replacing their own exception.
    /// </summary>
    private async Task StopActiveScan(DeviceType deviceType)
    {
        await _scanGate.WaitAsync();
        try
        {
            var scan = GetActiveScan(deviceType);
            if (scan != null)
            {
                await CommsService.Instance.Scan.StopScan(scan.Identifier);
                SetActiveScan(deviceType, null);
            }
        }
        catch (Exception ex)
        {
            RLog.Error(ex, $"Stopping the active {deviceType} scan failed.");
        }
        finally
        {
            _scanGate.Release();
        }
    }

    /// <summary>
    /// Returns the SDK identifier and online flag for a serial. For Aesthetix it restarts the
    /// kernel; for every other type it starts a serial-filtered scan and checks the device list the
    /// SDK reports.
    /// </summary>
    [Log]
    private async Task<(string? Identifier, bool isOnline)> IsDeviceOnline(string? serialNumber, DeviceType deviceType)
    {
        if (deviceType is DeviceType.Aesthetix)
        {
            
            // This is a full kernel shutdown and restart, not a passive check. It returns null
            // during shutdown or after cancellation.
            var aesthetrixDevice = await GetAvailableAesthetixDevice();

            if (aesthetrixDevice is not null && string.Equals(aesthetrixDevice.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase))
            {
                ReplaceAesthetixDevice(aesthetrixDevice);
                // Online requires both Online status and a non-empty hardware ID. A device with a
                // camera error, which has Error status, counts as offline.
                var aesthetixOnline = aesthetrixDevice.Status == DeviceStatus.Online && !string.IsNullOrEmpty(aesthetrixDevice.HardwareId);
                return (aesthetrixDevice.Identifier, aesthetixOnline);
            }
            return (null, false);

        }

        // The scan is left running after this call and is replaced by the next discovery for the
        // same type.
        await DiscoverDevices(deviceType, serialNumber);

        var found = CommsService.Instance.Devices.GetAvailableDevices();
        var deviceClass = GetDeviceClass(deviceType);
        // The list is read right after the scan starts. A device counts as found only when both
        // the device class and the serial match, ignoring case.
        var availableDevice = found.FirstOrDefault(d => d.DeviceClass == deviceClass && d.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase));

        return (availableDevice?.Identifier, availableDevice != null);
    }

    /// <summary>
    /// Returns true when a favourite was added, whether found online or confirmed by the user as
    /// offline. Returns false when the serial is already a favourite or the user declines.
    /// </summary>
    [Log]
    public async Task<bool> GetTamsDevice(string serial)
    {
        return await AsyncHelper.RunInThread(async () =>
        {
            await DiscoverDevices(DeviceType.Tams, serial);

            var found = CommsService.Instance.Devices.GetAvailableDevices();
            // This match checks the serial only, not the device class.
            var availableDevice = found.FirstOrDefault(d => d.SerialNumber.Equals(serial, StringComparison.OrdinalIgnoreCase));
            TamsDeviceAdaptor? tamsDevice = null;

            if (availableDevice != null)
            {
                // The duplicate check ignores case, unlike the exact comparison inside
                // AddFavouriteDevice.
                if (FavouriteDeviceList.FirstOrDefault(d => d.SerialNumber.Equals(availableDevice.SerialNumber, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    RLog.Info($"TAMS device {serial} already in device list, skipping.");
                    return false;
                }

                RLog.Info($"Found TAMS device {serial}, attempting to connect...");
                
                // The adaptor is created on the UI thread before connecting. Even if the
                // connection then throws, it is still added below.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    tamsDevice = new TamsDeviceAdaptor
                    {
                        SerialNumber = availableDevice.SerialNumber,
                        Identifier = availableDevice.Identifier,
                        Status = DeviceStatus.Offline,
                        NetworkStatus = StatusMessage.Offline,
                        HardwareStatus = StatusMessage.Disconnected
                    };
                });

                try
                {
                    // A connect and disconnect probe. On success the device ends up Online with
                    // hardware Disconnected.
                    var connectedDevice = await CommsService.Instance.Devices.ConnectDevice(
                        availableDevice.Identifier, 
                        Array.Empty<DeviceOperationParameter>());

                    if (connectedDevice is TamsDevice)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            tamsDevice.Status = DeviceStatus.Online;
                            tamsDevice.NetworkStatus = StatusMessage.Online;
                            tamsDevice.HardwareStatus = StatusMessage.Connected;
                            tamsDevice.GetNetworkInfo();
                        });
                        RLog.Info($"Successfully connected to TAMS device {serial}");
                    }
                    else
                    {
                        RLog.Warning($"Failed to cast connected device to TamsDevice for {serial}");
                    }
                    
                    // Disconnect to leave the device in a clean state
                    await CommsService.Instance.Devices.DisconnectDevice(availableDevice.Identifier);
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        tamsDevice.HardwareStatus = StatusMessage.Disconnected;
                    });
                }
                catch (Exception ex)
                {
                    RLog.Error(ex, $"Error connecting to TAMS device {serial}");
                }
            }
            else
            {
                // If the user answers No, nothing is added and the method returns false.
                if (!_dialogService.ShowYesNoMessageBox("Attention", $"The device with SN:{serial} was not found, are you sure you still want to add this device?", MessageIcons.Warning))
                {
                    return false;
                }
                RLog.Info($"TAMS device {serial} not found on network, adding as offline.");
                
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    tamsDevice = new TamsDeviceAdaptor
                    {
                        SerialNumber = serial,
                        Identifier = $"offline-{serial}",
                        Status = DeviceStatus.Offline,
                        NetworkStatus = StatusMessage.Offline,
                        HardwareStatus = StatusMessage.Disconnected
                    };
                });
            }

            // Adding goes through the dispatcher because it changes the bound collection.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (tamsDevice != null)
                {
                    AddFavouriteDevice(tamsDevice);
                }
            });

            return true;
        });
    }

    /// <summary>
    /// Scans a whole ID device class, probes each device that is not already a favourite, and
    /// returns only the devices whose probe did not throw. The favourite list itself is not
    /// changed.
    /// </summary>
    [Log]
    public async Task<List<IdDeviceAdaptor>> GetAvailableIdDevices(DeviceType deviceType)
    {
        try
        {
            // The scan is stopped and the flag cleared in finally, so both are reset even when
            // discovery throws.
            IsIdRefreshing = true;
            await DiscoverDevices(deviceType);

                var found = CommsService.Instance.Devices.GetAvailableDevices();
                
            var deviceClass = GetDeviceClass(deviceType);
            var addedDevices = new List<IdDeviceAdaptor>();
            
                // Only devices of the requested class are used. The serial check below skips any
                // device that is already a favourite, ignoring case.
                foreach (var availableDevice in found.Where(d => d?.DeviceClass == deviceClass))
                {
                    IdDeviceAdaptor? inlineDevice = null;
                    
                    if (availableDevice == null) continue;
                    if (FavouriteDeviceList.FirstOrDefault(d => d.SerialNumber.Equals(availableDevice.SerialNumber, StringComparison.OrdinalIgnoreCase)) != null)
                    {
                        RLog.Info($"Id device {availableDevice.SerialNumber} already in device list, skipping.");
                        continue;
                    }

                    RLog.Info($"Found Id device {availableDevice.SerialNumber}, attempting to connect...");
                    
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        inlineDevice = new IdDeviceAdaptor(deviceType)
                        {
                            SerialNumber = availableDevice.SerialNumber,
                            Identifier = availableDevice.Identifier,
                            Status = DeviceStatus.Offline,
                            NetworkStatus = StatusMessage.Offline,
                            HardwareStatus = StatusMessage.Disconnected
                        };
                    });
                    
                    try
                    {
                        // The connection type sent with the connect request depends on the class.
                        // The mock class gets Unknown.
                        var cameraConnectionType = availableDevice.DeviceClass switch
                        {
                            "id-inline" => CameraConnectionType.Usb2,
                            "id-mini" => CameraConnectionType.Ethernet,
                            _ => CameraConnectionType.Unknown
                        };
                        var connectedDevice = await CommsService.Instance.Devices.ConnectDevice(
                            availableDevice.Identifier, new List<DeviceOperationParameter>
                            {
                                new DeviceOperationParameter
                                {
                                    Key = "connectionType", 
                                    Value = cameraConnectionType
                                }
                            });
                        
                        if (connectedDevice is IdDevice idDevice)
                        {
                            await Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                // The connected SDK device is kept on the adaptor even though the
                                // device is disconnected straight afterwards.
                                inlineDevice.SdkDevice = idDevice;
                                inlineDevice.Status = DeviceStatus.Online;
                                inlineDevice.NetworkStatus = StatusMessage.Online;
                                inlineDevice.HardwareStatus = StatusMessage.Connected;
                            });
                            RLog.Info($"Successfully connected to Id Inline device {availableDevice.SerialNumber}");
                        }
                        else
                        {
                            RLog.Warning($"Failed to cast connected device to IdInlineDevice for {availableDevice.SerialNumber}");
                        }
                        
                        // Disconnect to leave the device in a clean state
                        await CommsService.Instance.Devices.DisconnectDevice(availableDevice.Identifier);
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            inlineDevice.HardwareStatus = StatusMessage.Disconnected;
                        });
                        
                        // A device whose connect or disconnect throws is skipped and left out of
                        // the result.
                        if (inlineDevice != null) addedDevices.Add(inlineDevice);
                    }
                    catch (Exception ex)
                    {
                        RLog.Error(ex, $"Error connecting to Id Inline device {availableDevice.SerialNumber}");
                    }
                }

                return addedDevices;
        }
        finally
        {
            // Nothing is left scanning after this method. StopActiveScan logs its own failures
            // instead of throwing.
            await StopActiveScan(deviceType);
            IsIdRefreshing = false;
        }
    }

    /// <summary>
    /// Only Online or Warning devices are shut down. They are marked Refreshing first so the UI
    /// shows the change while the shutdown is awaited.
    /// </summary>
    [Log]
    public async Task ShutdownDevice(DeviceBase device)
    {
        var status = device.Status;
        if (status is DeviceStatus.Online or DeviceStatus.Warning)
        {
            device.Status = DeviceStatus.Refreshing;
            await device.Shutdown();
        }
    }

    [Log]
    public async Task ShutdownAll()
    {
        // The flag is set first, so any acquire or favourite Aesthetix loop that checks it
        // afterwards stops before the cancel below.
        _isShuttingDown = true;
        CancelInFlightAesthetixAcquire();

        // A snapshot keeps the loop stable if the bound collection changes during the awaits.
        var favouriteDevices = FavouriteDeviceList.ToList();

        foreach (var device in favouriteDevices)
        {
            var status = device.Status;
            if (status is DeviceStatus.Online or DeviceStatus.Warning)
            {
                device.Status = DeviceStatus.Refreshing;
                await device.Shutdown();

                // The helper receives a 1-second and a 30-second span while it waits on
                // ShutdownCompleted. Devices are shut down one after another, so the waits add up.
                if (await AsyncHelper.WaitForCondition(() => device.ShutdownCompleted, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(30)))
                {
                    RLog.Warning($"{device.SerialNumber} disconnect timed out.");
                }
            }
        }
    }

    /// <summary>
    /// Resolves the three SDK services and registers a device class and a scanner under each of the
    /// four keys used by GetDeviceClass. The three ID keys share the same device and scanner types.
    /// </summary>
    private static (IDevicesScanService,
        IDevicesService,
        IDevicesCommandsService) CreateScanner()
    {
        var service = Ioc.Resolve<IDevicesService>();
        var scan = Ioc.Resolve<IDevicesScanService>();
        var command = Ioc.Resolve<IDevicesCommandsService>();

        service.RegisterDeviceClass<TamsDevice>("tams");
        scan.RegisterDeviceScanner<TamsDeviceScanner>("tams");
        service.RegisterDeviceClass<IdDevice>("id-inline");
        scan.RegisterDeviceScanner<IdDeviceScanner>("id-inline");
        service.RegisterDeviceClass<IdDevice>("id-mini");
        scan.RegisterDeviceScanner<IdDeviceScanner>("id-mini");
        service.RegisterDeviceClass<IdDevice>("id-mock");
        scan.RegisterDeviceScanner<IdDeviceScanner>("id-mock");

        // The tuple order (scan, devices, command) must match the order of the deconstruction in
        // the constructor.
        return (scan, service, command);
    }
}
