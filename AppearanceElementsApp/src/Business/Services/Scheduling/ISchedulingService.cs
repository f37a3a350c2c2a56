using System;
using System.Threading.Tasks;
using Quartz;
using System.CodeDom.Compiler;

namespace AppearanceElementsApp.Business.Services.Scheduling;

[GeneratedCode("AutomaticInterface", "")]
public interface ISchedulingService
{
    Task Initialize();

    Task Shutdown();

    Task ScheduleJob<TJob>(
        string identifier,
        Action<SimpleScheduleBuilder> schedule,
        int startDelayInSeconds)
        where TJob : IJob;

    Task ScheduleDailyJob<TJob>(
        string identifier,
        Action<DailyTimeIntervalScheduleBuilder> schedule)
        where TJob : IJob;
}
