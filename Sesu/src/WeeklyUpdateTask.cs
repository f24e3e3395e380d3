/*
 * Defines a scheduled task under AppKeys.WeeklyTaskKey, passing a TimeSpan of seven days.
 */
using System;

public sealed class WeeklyUpdateTask : ScheduledTask
{
    public WeeklyUpdateTask() : base(AppKeys.WeeklyTaskKey, TimeSpan.FromDays(7))
    {
    }
}
