using System;
using JYModel;
using NUnit.Framework;

namespace JYCommon.Tests
{
    [TestFixture, Order(3)]
    public class HistoryTests
    {
        [Test]
        public void SamplesLandOnTheirLevelAndComeBackAfterARestart()
        {
            var model = new sys_EquipModel { ID = 50, Name = "history" };
            var equip = new EquipInfo(50, model);
            var t = new DateTime(2026, 3, 10, 10, 23, 0);
            DateTime[] samples =
            {
                t,                          // year differs from the empty slots: level 0
                t.AddMinutes(4),            // 10:27, next ten minutes: level 4
                t.AddMinutes(5),            // 10:28: level 5
                t.AddMinutes(5.5),          // same minute: current value only
                t.AddMinutes(42),           // 11:05: level 3
                t.AddDays(1).AddHours(-1),  // next day: level 2
            };
            for (int i = 0; i < samples.Length; i++)
            {
                equip.Updatedata(new sys_EquipDataModel { Equipid = 50, AIAO = i, CreateDate = samples[i] });
            }

            var restarted = new EquipInfo(50, model);
            restarted.LoadHistoryData();
            // slot (level) -> sample; no month row was stored, so slot 1 keeps its 2000-01-01
            int[] expected = { 0, -1, 5, 4, 1, 2, 5 };
            for (int level = 0; level < 7; level++)
            {
                DateTime want = expected[level] < 0 ? new DateTime(2000, 1, 1) : samples[expected[level]];
                Assert.That(restarted.datahistory[level].CreateDate, Is.EqualTo(want), "level " + level);
            }
            Assert.That(restarted.datahistory[4].AIAO, Is.EqualTo(1));
            Assert.That(restarted.nowdata.AIAO, Is.EqualTo(5));
        }
    }
}
