/*
 * Checks how TaskData picks its next start time. Daily, weekly and monthly tasks use a time of day
 * in minutes since midnight; a cyclic task uses an interval counted from the current minute.
 * Expected values are computed from the clock, so the tests hold at any time they run.
 */
using System;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.CalmeLix
{
    public class ScheduleTests
    {
        /// <summary>
        /// Drops the seconds, since start times fall on whole minutes.
        /// </summary>
        private static DateTime Minute(DateTime t) => new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0);

        /// <summary>
        /// Minutes since midnight, for example 9:30 gives 570.
        /// </summary>
        private static int Slot(DateTime t) => t.Hour * 60 + t.Minute;

        /// <summary>
        /// With false the int is a time of day, as the daily tests use it; with true it is a cyclic
        /// interval, as the cyclic test uses it.
        /// </summary>
        private static TaskData Daily(int time) => new TaskData(new TaskData(), "daily", false, time, "/src", null);

        [Fact]
        public void DailyRunsTodayBeforeTheSlotAndTomorrowAfterIt()
        {
            // Near midnight the hour ahead can fall on the next day; its slot has then already
            // passed today, so tomorrow is still the right answer.
            var ahead = Minute(DateTime.Now.AddHours(1));
            var task = Daily(Slot(ahead));
            task.SetNextBackupBeginTime(false);
            Assert.Equal(ahead, task.BackupBeginTime);

            var passed = Minute(DateTime.Now.AddHours(-1));
            task = Daily(Slot(passed));
            task.SetNextBackupBeginTime(false);
            // A slot already passed moves to the same minute tomorrow; at 00:30, passed is 23:30
            // yesterday, and one day later is today at 23:30.
            Assert.Equal(passed.AddDays(1), task.BackupBeginTime);
        }

        [Fact]
        public void WeeklyTakesTheNearestSelectedDay()
        {
            var today = DateTime.Today;
            // Maps DayOfWeek to a bit with Monday as bit 0: Monday (1) gives bit 0, Sunday (0)
            // gives (0+6)%7, bit 6.
            DayWeeks Flag(DateTime d) => (DayWeeks)(1 << (((int)d.DayOfWeek + 6) % 7));
            // Neither selected day is today, so the time of day cannot change which one is picked;
            // +2 is nearer than +5.
            var task = new TaskData(new TaskData(), "weekly", Flag(today.AddDays(5)) | Flag(today.AddDays(2)), 9 * 60 + 30, "/src", null);
            task.SetNextBackupBeginTime(false);
            Assert.Equal(today.AddDays(2).AddHours(9).AddMinutes(30), task.BackupBeginTime);
        }

        [Fact]
        public void MonthlyLastDayAndADayThatAMonthLacks()
        {
            var now = DateTime.Now;
            // 100 as the day means the last day of the month, at 23:59.
            var task = new TaskData(new TaskData(), "monthly", 100, 23 * 60 + 59, "/src", null);
            task.SetNextBackupBeginTime(false);
            var last = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month), 23, 59, 0);
            if (last <= now)
            {
                var next = last.AddDays(1);
                last = new DateTime(next.Year, next.Month, DateTime.DaysInMonth(next.Year, next.Month), 23, 59, 0);
            }
            Assert.Equal(last, task.BackupBeginTime);

            // The 31st: months without it are skipped.
            task = new TaskData(new TaskData(), "monthly", 31, 0, "/src", null);
            task.SetNextBackupBeginTime(false);
            // Day 31 at 00:00 today has already passed, so the search starts tomorrow and skips
            // months shorter than 31 days.
            var day = DateTime.Today.AddDays(1);
            while (day.Day != 31)
            {
                day = day.AddDays(1);
            }
            Assert.Equal(day, task.BackupBeginTime);
        }

        [Fact]
        public void CyclicCountsFromThisMinuteAndAnInvalidTaskHasNoTime()
        {
            var task = new TaskData(new TaskData(), "cyclic", true, 30, "/src", null);
            var before = Minute(DateTime.Now);
            task.SetNextBackupBeginTimeforCyclic();
            // The range allows for the minute changing during the call.
            Assert.InRange(task.BackupBeginTime, before.AddMinutes(30), Minute(DateTime.Now).AddMinutes(30));

            // The fixed-time calculation leaves a cyclic task's time alone.
            var cyclicTime = task.BackupBeginTime;
            task.SetNextBackupBeginTime(false);
            Assert.Equal(cyclicTime, task.BackupBeginTime);

            task.IsInvalid = true;
            task.SetNextBackupBeginTime(false);
            // An invalid task gets the default DateTime, with zero ticks.
            Assert.Equal(0, task.BackupBeginTime.Ticks);
        }
    }
}
