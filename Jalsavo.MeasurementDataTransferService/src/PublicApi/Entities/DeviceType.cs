/*
 * Lists device kinds, with Unknown as the default zero value.
 */
namespace Jalsavo.MeasurementDataTransferService.PublicApi.Entities;

public enum DeviceType
{
    Unknown,
    Tams,
    Optimap
}
