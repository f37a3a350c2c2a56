/*
 * Quartz job that fetches version information through the app service each time its trigger fires,
 * passing true.
 */
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.App;
using Quartz;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.Scheduling.Jobs;

public class CheckUpdateJob : IJob
{
    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            await AppService.Instance.GetVersionInformation(true);
        }
        catch (System.Exception e)
        {
            // Any failure is logged and swallowed, so the job returns normally to the scheduler
            // and later triggers still run.
            RLog.Warning(e, "Unable to check for updates.");
        }
    }
}
