/*
 * Wraps one Quartz scheduler. Initialize routes Quartz logging to the app logger, then builds an
 * in-memory scheduler with up to ten worker threads and starts it. The two scheduling methods
 * register a job under an identifier, with either a simple trigger or a daily-interval trigger.
 * Initialize must run before scheduling or Shutdown, since both use the scheduler it creates.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using AutomaticInterface;
using Quartz;
using Quartz.Logging;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.Scheduling;

[GenerateAutomaticInterface]
public class SchedulingService : ISchedulingService
{
    private IScheduler _scheduler;

    public async Task Initialize()
    {
        // Set before the scheduler is built, so messages logged while it is built and started
        // already go through SchedulingLogProvider.
        LogProvider.SetCurrentLogProvider(new SchedulingLogProvider());
        //Your scheduler
        _scheduler = await SchedulerBuilder.Create(new NameValueCollection())
            .WithName("AppScheduler")
            .WithId("Main")
            .UseDefaultThreadPool(x =>
            {
                x.MaxConcurrency = 10;
            })
            .UseInMemoryStore()
            .BuildScheduler();
        
        await _scheduler.Start();
    }

    public async Task Shutdown()
    {
        await _scheduler.Shutdown();
    }

    public async Task ScheduleJob<TJob>(string identifier, Action<SimpleScheduleBuilder> schedule, int startDelayInSeconds) where TJob : IJob
    {
        var jobDetail = JobBuilder.Create<TJob>()
            .WithIdentity(identifier)
            .Build();

        // The trigger's name is the job's identifier plus "Trigger". The first run is delayed by
        // startDelayInSeconds; for example, 300 starts it five minutes from now.
        var trigger = TriggerBuilder.Create()
            .WithIdentity(identifier + "Trigger")
            .StartAt(DateBuilder.FutureDate(startDelayInSeconds, IntervalUnit.Second))
            .WithSimpleSchedule(schedule)
            .Build();

        await _scheduler.ScheduleJob(jobDetail, trigger);
    }

    public async Task ScheduleDailyJob<TJob>(string identifier, Action<DailyTimeIntervalScheduleBuilder> schedule) where TJob : IJob
    {
        var jobDetail = JobBuilder.Create<TJob>()
            .WithIdentity(identifier)
            .Build();

        var trigger = TriggerBuilder.Create()
            .WithIdentity(identifier + "Trigger")
            .WithDailyTimeIntervalSchedule(schedule)
            .Build();

        await _scheduler.ScheduleJob(jobDetail, trigger);
    }
}
