/*
 * Lets callers cancel whatever result operations the implementing service is running.
 */
namespace AppearanceElementsApp.Business.Services.DeviceServices;

public interface ICancellableResultsService
{
    void CancelRunningOperations();
}
