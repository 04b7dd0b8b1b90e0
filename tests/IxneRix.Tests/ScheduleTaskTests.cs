using System;
using System.Collections.Generic;
using Xunit;

namespace IxneRix.Tests
{
    public class ScheduleTaskTests
    {
        [Fact]
        public void ADailyTaskRunsOnceAtItsHourAndMinuteAndAgainTheNextDay()
        {
            List<string> runs = new List<string>();
            ScheduleTask schedule = new ScheduleTask();
            schedule.AddTask(new Task(9, 30, (bShowTip, positiveCheck) => runs.Add(bShowTip + " " + positiveCheck)));
            DateTime day = new DateTime(2024, 5, 1);

            // 9:29 is a minute early and 10:30 matches only the minute, so neither is due.
            schedule.RunDueTasks(day.AddHours(9).AddMinutes(29));
            schedule.RunDueTasks(day.AddHours(10).AddMinutes(30));
            Assert.Empty(runs);

            schedule.RunDueTasks(day.AddHours(9).AddMinutes(30));
            // A second call within the same minute must not run the task again.
            schedule.RunDueTasks(day.AddHours(9).AddMinutes(30).AddSeconds(30));
            Assert.Equal(new[] { "True False" }, runs);

            // The next day at 9:30 the task is due again.
            schedule.RunDueTasks(day.AddDays(1).AddHours(9).AddMinutes(30));
            Assert.Equal(2, runs.Count);
        }
    }
}
