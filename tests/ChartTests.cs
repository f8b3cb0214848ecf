/*
 * Checks ChartMethord's table builders on small hand-made tables. Meter readings become per-row
 * usage, then rates against the previous row and against an earlier period, and a separate test
 * covers row and column totals and merging two tables on a shared column. Each test builds its own
 * tables, so no state passes between tests.
 */
using System;
using System.Data;
using NUnit.Framework;

namespace JYCommon.Tests
{
    [TestFixture, Order(5)]
    public class ChartTests
    {
        private static readonly string[] Names = { "CreateDate", "Time", "Value", "Using", "Rate", "UsingPre", "Compare" };

        /// <summary>
        /// Meter readings at 00:00, 01:00, 02:00 and 03:00.
        /// </summary>
        private static DataTable Readings(params double[] values)
        {
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(int));
            dt.Columns.Add("CreateDate", typeof(DateTime));
            dt.Columns.Add("Value", typeof(double));
            for (int i = 0; i < values.Length; i++)
            {
                // ID counts from 1, and row i is stamped at hour i; the builders derive the Time
                // text from these hours, so the row at hour 1 becomes "1点".
                dt.Rows.Add(i + 1, new DateTime(2026, 5, 1, i, 0, 0), values[i]);
            }
            return dt;
        }

        private static double[] Column(DataTable dt, string name, int rows)
        {
            var result = new double[rows];
            for (int i = 0; i < rows; i++)
            {
                result[i] = Convert.ToDouble(dt.Rows[i][name]);
            }
            return result;
        }

        [Test]
        public void ReadingsBecomeUsageAndRatesAgainstThePreviousRowAndPeriod()
        {
            DataTable usage = ChartMethord.RqUsingTable("H", Readings(10, 15, 25, 30), "CreateDate", "Time", "Value", "Using");
            Assert.That(usage.Rows[1]["Time"], Is.EqualTo("1点"));
            Assert.That(usage.Rows[3]["Time"], Is.EqualTo("InValid"));
            // Each usage is the next reading minus this one: 15-10=5, 25-15=10, 30-25=5. The last
            // row has no next reading, so it gets 0 and Time "InValid".
            Assert.That(Column(usage, "Using", 4), Is.EqualTo(new double[] { 5, 10, 5, 0 }));

            DataTable month = ChartMethord.RqmonthtomonthTable("H", Readings(10, 15, 25, 30), Names);
            // Only the three rows that have a usage remain. The rates equal each usage as a
            // percentage of the one before it, 10/5 giving 200 and 5/10 giving 50, with 100 on the
            // first row.
            Assert.That(month.Rows.Count, Is.EqualTo(3));
            Assert.That(Column(month, "Rate", 3), Is.EqualTo(new double[] { 100, 200, 50 }));

            DataTable year = ChartMethord.RqyearandmonthTable("H", Readings(10, 15, 25, 30), Readings(0, 4, 12, 20), Names);
            // Rate here is the change against the previous row, (10-5)/5 = 100 and (5-10)/10 =
            // -50. UsingPre is the earlier period's usage (4-0, 12-4, 20-12), and Compare is the
            // change against it: (5-4)/4 = 25, (5-8)/8 = -37.5.
            Assert.That(Column(year, "Rate", 3), Is.EqualTo(new double[] { 0, 100, -50 }));
            Assert.That(Column(year, "UsingPre", 3), Is.EqualTo(new double[] { 4, 8, 8 }));
            Assert.That(Column(year, "Compare", 3), Is.EqualTo(new double[] { 25, 25, -37.5 }));
            Assert.That(year.Rows.Count, Is.EqualTo(3));
        }

        [Test]
        public void AnEmptyPeriodGivesNoTableOrNoComparison()
        {
            // With no current readings, both builders return null rather than an empty table.
            Assert.That(ChartMethord.RqmonthtomonthTable("H", Readings(), Names), Is.Null);
            Assert.That(ChartMethord.RqyearandmonthTable("H", Readings(), Readings(0, 4), Names), Is.Null);
            // With no earlier readings, the current rows and their row-to-row rates are still
            // produced.
            DataTable year = ChartMethord.RqyearandmonthTable("H", Readings(10, 15, 25, 30), Readings(), Names);
            Assert.That(year.Rows.Count, Is.EqualTo(3));
            Assert.That(Column(year, "Rate", 3), Is.EqualTo(new double[] { 0, 100, -50 }));
        }

        [Test]
        public void RowAndColumnTotalsAndMergesByTheSharedColumn()
        {
            var dt = new DataTable();
            dt.Columns.Add("Time");
            dt.Columns.Add("A");
            dt.Columns.Add("B");
            dt.Rows.Add("1点", "1", "2");
            dt.Rows.Add("2点", "3", "4");

            // Sum adds A and B in each row: 1+2=3 and 3+4=7.
            ChartMethord.ColumnAdd("SUM", dt, "Time", "Sum");
            Assert.That(Column(dt, "Sum", 2), Is.EqualTo(new double[] { 3, 7 }));
            // The second call leaves the count at 3, so it fills the 合计 row made by the first call
            // instead of adding another; B's total is 2+4=6.
            ChartMethord.RowAdd("SUM", dt, "Time", "合计", "A");
            ChartMethord.RowAdd("SUM", dt, "Time", "合计", "B");
            Assert.That(dt.Rows.Count, Is.EqualTo(3));
            Assert.That(Column(dt, "B", 3), Is.EqualTo(new double[] { 2, 4, 6 }));

            var other = new DataTable();
            other.Columns.Add("Time");
            other.Columns.Add("C");
            other.Rows.Add("2点", "9");
            other.Rows.Add("3点", "8");
            // Rows are matched on Time. 2点 receives C's 9 in the new Other column, and 3点, which
            // dt lacks, is appended after the 合计 row.
            DataTable merged = ChartMethord.MegaTable(dt, other, "Time", "C", "Other");
            Assert.That(merged.Rows.Count, Is.EqualTo(4));
            Assert.That(merged.Rows[1]["Other"], Is.EqualTo("9"));
            Assert.That(merged.Rows[3]["Time"], Is.EqualTo("3点"));
            Assert.That(merged.Rows[3]["Other"], Is.EqualTo("8"));
        }
    }
}
