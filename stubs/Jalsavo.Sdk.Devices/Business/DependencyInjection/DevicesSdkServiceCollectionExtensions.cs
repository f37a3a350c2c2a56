// Part of the stand-in for the maker's device SDK (Jalsavo.Sdk.Devices.Business.DependencyInjection): registers the
// SDK's services, which the app resolves through its Ioc (DeviceService.CreateScanner, AesthetixDevice).
using Jalsavo.Sdk.Devices.Aesthetix.Business;
using Jalsavo.Sdk.Devices.Business.Services;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Microsoft.Extensions.DependencyInjection;

namespace Jalsavo.Sdk.Devices.Business.DependencyInjection;

/// <summary>Registers the device SDK's services.</summary>
public static class DevicesSdkServiceCollectionExtensions
{
    /// <summary>
    /// Registers, as singletons, <see cref="IDevicesService"/>, <see cref="IDevicesScanService"/>,
    /// <see cref="IDevicesCommandsService"/>, <see cref="IDevicesCalibrationService"/> and <see cref="HardwareLicenceStore"/>.
    /// The device classes and scanners are registered on the services afterwards (RegisterDeviceClass, RegisterDeviceScanner).
    /// </summary>
    public static IServiceCollection AddDevicesSdk(this IServiceCollection services)
    {
        services.AddSingleton<DeviceRegistry>();
        services.AddSingleton<IDevicesService, DevicesService>();
        services.AddSingleton<IDevicesScanService, DevicesScanService>();
        services.AddSingleton<IDevicesCommandsService, DevicesCommandsService>();
        services.AddSingleton<IDevicesCalibrationService, DevicesCalibrationService>();
        services.AddSingleton<HardwareLicenceStore>();
        return services;
    }
}
