/*
 * Implements IOmetrixEventReceiverService by forwarding each TakeScreenshot call, unchanged, to
 * the screenshot service passed to its constructor.
 */
using AppearanceElementsApp.Business.Services.App;
using Ometrix.Services;

namespace AppearanceElementsApp.Business.Services.Ometrix;

public class OmetrixEventReceiverService : IOmetrixEventReceiverService
{
    /// <summary>
    /// Set only in the constructor, and used by every screenshot request.
    /// </summary>
    private IScreenshotService dvs;

    public OmetrixEventReceiverService(
        IScreenshotService screenshotService
    )
    {
        dvs = screenshotService;
    }

    public void TakeScreenshot()
    {
        dvs.TakeScreenshot();
    }
}
