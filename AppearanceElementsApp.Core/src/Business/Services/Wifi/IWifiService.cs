/*
 * Declares a service whose Wi-Fi monitoring is started and stopped explicitly.
 */
namespace AppearanceElementsApp.Core.Business.Services.Wifi;

public interface IWifiService
{
    void StartMonitoring();
    void StopMonitoring();
}
