// Stand-in for Ometrix.Services.IOmetrixEventReceiverService of the maker's Ometrix libraries: what the Ometrix
// viewer asks of the app that opened it.
namespace Ometrix.Services;

/// <summary>Requests from the Ometrix viewer that the app carries out.</summary>
public interface IOmetrixEventReceiverService
{
    /// <summary>Takes a screenshot of the app.</summary>
    void TakeScreenshot();
}
