/*
 * Exception type for transfer failures; the inner-exception constructor keeps the original cause
 * when download errors are wrapped.
 */
namespace Jalsavo.MeasurementDataTransferService.PublicApi.Exceptions;

public class DataTransferException : Exception
{
    public DataTransferException()
    {
    }

    public DataTransferException(string message)
        : base(message)
    {
    }

    public DataTransferException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
