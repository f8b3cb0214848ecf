/*
 * Checks EquipInfo.DealTiming, the timed switching of a device output. One test uses rows in
 * sys_EquipTiming that reach the slave at address 9; the other hands sys_EquipTimingModel objects
 * straight to DealTiming. The expected results show 1 for start, 0 for stop and 2 for no change.
 */
using System;
using JYDAL;
using JYModel;
using NUnit.Framework;

namespace JYCommon.Tests
{
    /// <summary>
    /// Runs before the driver thread starts, so this device's port is used by this test alone.
    /// </summary>
    [TestFixture, Order(1)]
    public class ScheduleTests
    {
        /// <summary>
        /// Inserts an enabled schedule for device 99 that runs from yesterday to tomorrow on every
        /// weekday. Its first two slots both carry doState, at time1 and time2.
        /// </summary>
        private static void AddSchedule(int workMode, int doState, int time1, int time2)
        {
            DBHelp.Execute("INSERT INTO sys_EquipTiming (EquipID, State, BeginTime, EndTime, WorkMode, DOState1, DOState2, DOState3, DOState4, DOTime1, DOTime2, DOTime3, DOTime4, Week1, Week2, Week3, Week4, Week5, Week6, Week7) "
                + "VALUES (99, 1, @p0, @p1, @p2, @p3, @p3, 0, 0, @p4, @p5, 0, 0, 1, 1, 1, 1, 1, 1, 1)",
                DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), workMode, doState, time1, time2);
        }

        /// <summary>
        /// Builds an in-memory schedule with the same range and weekdays, setting only entry 2 of
        /// DOState and DOTime.
        /// </summary>
        private static sys_EquipTimingModel Timing(int workMode, int doState, int doTime)
        {
            var wt = new sys_EquipTimingModel { BeginTime = DateTime.Now.AddDays(-1), EndTime = DateTime.Now.AddDays(1), WorkMode = workMode };
            wt.DOState[2] = doState;
            wt.DOTime[2] = doTime;
            for (int i = 0; i < 7; i++)
            {
                wt.Week[i] = true;
            }
            return wt;
        }

        [Test]
        public void AScheduleForThisMinuteSwitchesTheDoAndStopBeatsStart()
        {
            var model = new sys_EquipModel { ID = 99, Name = "timed", LinkMode = 1, Ip = "127.0.0.1", Ipport = TestEnv.Port, IOMode = 0, Addr = 9, IsTiming = 1 };
            DeviceSim.Slave device = TestEnv.Devices.Slaves[9];
            DateTime now = DateTime.Now;
            // Adds an hourly start for this minute. DealTiming is retried until it returns a
            // non-negative code and coil 0 is on. The % 60 turns minute 59 + 1 into 0.
            AddSchedule(1, 2, now.Minute, (now.Minute + 1) % 60);
            var equip = new EquipInfo(99, model);
            Assert.That(TestEnv.WaitFor(() => equip.DealTiming() >= 0 && device.Coils[0]));

            int minuteOfDay = now.Hour * 60 + now.Minute;
            // A daily stop for this minute joins the hourly start row, which stays in the table,
            // and the coil ending off shows the stop wins. At 23:59, 1439 + 1 wraps to 0.
            AddSchedule(2, 1, minuteOfDay, (minuteOfDay + 1) % 1440);
            equip = new EquipInfo(99, model);
            Assert.That(TestEnv.WaitFor(() => equip.DealTiming() >= 0 && !device.Coils[0]));
        }

        [Test]
        public void ScheduleRulesGiveStartStopOrNoChange()
        {
            var equip = new EquipInfo(98, new sys_EquipModel());
            DateTime now = DateTime.Now;
            int minuteOfDay = now.Hour * 60 + now.Minute;

            // Hourly: only the minutes past the hour count.
            Assert.That(equip.DealTiming(Timing(1, 2, 120 + now.Minute)), Is.EqualTo(1));
            // Daily: minutes since midnight.
            Assert.That(equip.DealTiming(Timing(2, 1, minuteOfDay)), Is.EqualTo(0));
            Assert.That(equip.DealTiming(Timing(2, 1, (minuteOfDay + 1) % 1440)), Is.EqualTo(2));
            // Weekly: an unchecked day means no change; Week[0] is Monday.
            sys_EquipTimingModel weekly = Timing(3, 1, minuteOfDay);
            // DayOfWeek counts Sunday as 0, so Sunday maps to 6 and Monday to 0.
            weekly.Week[((int)now.DayOfWeek + 6) % 7] = false;
            Assert.That(equip.DealTiming(weekly), Is.EqualTo(2));
            // An EndTime before the BeginTime leaves the time between them out.
            sys_EquipTimingModel outside = Timing(2, 1, minuteOfDay);
            outside.BeginTime = now.AddDays(1);
            outside.EndTime = now.AddDays(-1);
            Assert.That(equip.DealTiming(outside), Is.EqualTo(2));
            // A range that has ended does nothing.
            outside.BeginTime = now.AddDays(-2);
            Assert.That(equip.DealTiming(outside), Is.EqualTo(2));
        }
    }
}
