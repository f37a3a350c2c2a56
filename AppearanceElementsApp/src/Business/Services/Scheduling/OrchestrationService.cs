/*
 * Starts the scheduling service, then registers the update-check job to repeat every five minutes,
 * with its first run five minutes after startup. Shutdown is passed straight through to the
 * scheduling service.
 */
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.Scheduling.Jobs;
using AutomaticInterface;

namespace AppearanceElementsApp.Business.Services.Scheduling;

[GenerateAutomaticInterface]
public class OrchestrationService : IOrchestrationService
{
    private ISchedulingService _schedulingService;


    public OrchestrationService(ISchedulingService schedulingService)
    {
        _schedulingService = schedulingService;
    }

    public async Task Initialize()
    {
        // This must complete first, because it builds the scheduler that ScheduleJob registers
        // with.
        await _schedulingService.Initialize();
        
        //Let the application start before checking for updates
        await _schedulingService.ScheduleJob<CheckUpdateJob>(nameof(CheckUpdateJob), schedule => schedule.WithIntervalInMinutes(5).RepeatForever(), 5 * 60);
    }

    public async Task Shutdown()
    {
        await _schedulingService.Shutdown();
    }
    
}
