/*
 * Defines a scheduled task under AppKeys.DailyTaskKey, passing a TimeSpan of one day.
 */
using System;

public sealed class DailyUpdateTask : ScheduledTask
{
    public DailyUpdateTask() : base(AppKeys.DailyTaskKey, TimeSpan.FromDays(1))
    {
    }
}
