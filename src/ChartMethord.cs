/*
 * Builds DevExpress chart series and a secondary Y axis, and reshapes DataTables of successive
 * readings into period usage, totals and percentage comparisons for charts. RqUsingTable is the
 * base step: it labels each row by hour, day, month or year and stores the difference to the next
 * reading. RqmonthtomonthTable adds a rate against the previous row, and RqyearandmonthTable also
 * joins a previous period's usage by label through MegaTable. ColumnAdd and RowAdd append an
 * aggregate column or row to the table they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
//---引用Chart图
using DevExpress.XtraCharts; //类似Chart图，图形组件
using System.Drawing;
using JYMethord;

namespace JYCommon
{
    //------------Chart图操作----------
    public class ChartMethord
    {
        /// <summary> 
        /// //动态创建chart系列 
        /// </summary> 
        /// <param name="caption">图标名称</param> 
        /// <param name="viewType">图标类型</param> 
        /// <param name="dt"> chart数据源</param>
        /// <param name="xColumnName">指定X轴显示的列</param> 
        /// <param name="yColumnName">指定Y轴显示的列</param>
        public static Series CreateSeries(string caption, ViewType viewType, DataTable dt, string xColumnName, string yColumnName)
        {
            #region 动态创建chart 
            //创建Chart 
            Series series1 = new Series(caption, viewType);
            // The series reads its columns by name from this table, so xColumnName and yColumnName
            // must exist in it.
            series1.DataSource = dt;
            //设置X坐标 
            series1.ArgumentScaleType = ScaleType.Qualitative;
            // Qualitative arguments treat the X values as labels, such as the ones RqUsingTable
            // writes, not as times.
            series1.ArgumentDataMember = xColumnName;
            //设置Y坐标 
            series1.ValueScaleType = ScaleType.Numerical;
            series1.ValueDataMembers.AddRange(new string[] { yColumnName });

            return series1;
            #endregion
        }
        //---创建2nd Y轴
        public static SecondaryAxisY CreateAxisY(string axisyname)
        {
            // The axis name doubles as its visible title, aligned to the far end.
            SecondaryAxisY tsecondaryAxisY = new SecondaryAxisY(axisyname);
            tsecondaryAxisY.Title.Text = axisyname;
            tsecondaryAxisY.Title.Alignment = StringAlignment.Far;
            tsecondaryAxisY.Title.Visible = true;
            tsecondaryAxisY.Title.Font = new System.Drawing.Font("宋体", 9);
            return tsecondaryAxisY;
        }
        /// <summary>
        /// 里程碑表格转化为使用量表格
        /// </summary>
        public static DataTable RqUsingTable(string type, DataTable dtsrc, string strcreatedate, string time, string vlue, string vusing)
        {

            // Rows must be in time order, since row i gets value[i+1] minus value[i]. E.g.
            // readings 100, 130 and 145 at 8, 9 and 10 o'clock with type H give labels 8点, 9点,
            // InValid and usage 30, 15, 0. An empty table returns null, and an unknown type leaves
            // every label but the last empty.
            if (dtsrc.Rows.Count <= 0)
            {
                return null;
            }
            // -- -- -- -- -- -- -- -- - 向数据表添加X,Y 轴显示列 -- -- -- -- -- -- -- -- --
            DataTable dt = dtsrc.Copy();
            dt.Columns.Add(time, Type.GetType("System.String"));
            dt.Columns.Add(vusing, Type.GetType("System.Double"));
            switch (type)
            {
                case "H":
                    // The bound stops one short because the last row has no next reading and is
                    // labelled separately below.
                    for (int i = 0; i < dtsrc.Rows.Count - 1; i++)
                    {
                        dt.Rows[i][time] = Convert.ToDateTime(dt.Rows[i][strcreatedate]).Hour.ToString() + "点";
                    }
                    break;
                case "D":
                    for (int i = 0; i < dtsrc.Rows.Count - 1; i++)
                    {
                        dt.Rows[i][time] = Convert.ToDateTime(dt.Rows[i][strcreatedate]).Day.ToString() + "号";
                    }
                    break;
                case "M":
                    for (int i = 0; i < dtsrc.Rows.Count - 1; i++)
                    {
                        dt.Rows[i][time] = Convert.ToDateTime(dt.Rows[i][strcreatedate]).Month.ToString() + "月";
                    }
                    break;
                case "Y":
                    for (int i = 0; i < dtsrc.Rows.Count - 1; i++)
                    {
                        dt.Rows[i][time] = Convert.ToDateTime(dt.Rows[i][strcreatedate]).Year.ToString() + "年";
                    }
                    break;
                default:
                    break;
            }
            // InValid marks the row without a usage value, and RqyearandmonthTable removes rows by
            // this label.
            dt.Rows[dtsrc.Rows.Count - 1][time] = "InValid";
            for (int i = 0; i < dtsrc.Rows.Count - 1; i++)
            {
                // The difference is stored as text and converted by the Double column.
                dt.Rows[i][vusing] = (Convert.ToDouble(dt.Rows[i + 1][vlue]) - Convert.ToDouble(dt.Rows[i][vlue])).ToString();
            }
            dt.Rows[dt.Rows.Count - 1][vusing] = 0;
            return dt;
        }
        /// <summary>
        /// 整行合计
        /// </summary>
        public static DataTable ColumnAdd(string type, DataTable dt, string strColtime, string strcolumn)
        {
            double sum = 0;
            double min = -1;
            double max = 0;

            double avg = 0;
            double tempv = 0;
            dt.Columns.Add(strcolumn);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                tempv = 0;
                sum = 0;
                // Min and max restart for each row, so the values set before the loop are never
                // used.
                min = double.MaxValue;
                max = double.MinValue;
                avg = 0;
                foreach (DataColumn dc in dt.Columns)
                {
                    if (dc.ColumnName != strColtime && dc.ColumnName != strcolumn)
                    {
                        tempv = Convert.ToDouble(dt.Rows[i][dc.ColumnName]);
                        sum += tempv;
                        min = (min < tempv ? min : tempv);
                        max = (max > tempv ? max : tempv);
                        avg++;
                    }
                }
                switch (type)
                {
                    case "SUM":
                        dt.Rows[i][strcolumn] = sum.ToString();
                        break;
                    case "MIN":
                        dt.Rows[i][strcolumn] = min.ToString();
                        break;
                    case "MAX":
                        dt.Rows[i][strcolumn] = max.ToString();
                        break;
                    case "AVG":
                        dt.Rows[i][strcolumn] = (sum / avg).ToString();
                        break;
                    default:
                        break;
                }

            }
            return dt;
        }
        /// <summary>
        /// 整列合计，rowname参照strrow如果对应行不存在则添加
        /// </summary>
        public static DataTable RowAdd(string type, DataTable dt, string strrow, string rowname, string strcolumn)
        {
            double sum = 0;
            double min = -1;
            double max = 0;

            double avg = 0;
            double tempv = 0;
            tempv = Convert.ToDouble(dt.Rows[0][strcolumn]);
            min = tempv;
            max = tempv;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i][strrow].ToString() != rowname)
                {
                    tempv = Convert.ToDouble(dt.Rows[i][strcolumn]);
                    sum += tempv;
                    min = (min < tempv ? min : tempv);
                    max = (max > tempv ? max : tempv);
                    avg++;
                }
            }
            DataRow dr = null;
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (dt.Rows[j][strrow].ToString() == rowname)
                {
                    dr = dt.Rows[j];
                }
            }
            if (dr == null)
            {
                dr = dt.NewRow();
                dr[strrow] = rowname;
            }
            switch (type)
            {
                case "SUM":
                    dr[strcolumn] = sum.ToString();
                    break;
                case "MIN":
                    dr[strcolumn] = min.ToString();
                    break;
                case "MAX":
                    dr[strcolumn] = max.ToString();
                    break;
                case "AVG":
                    dr[strcolumn] = (sum / avg).ToString();
                    break;
                default:
                    break;
            }
            // Only a row from NewRow is still detached; a found row is already in the table.
            if (dr.RowState == DataRowState.Detached)
            {
                dt.Rows.Add(dr);
            }
            return dt;
        }



        /// <summary>
        /// 合并两个表格数据融合
        /// </summary>
        /// <param name="dt1">表格1</param>
        /// <param name="dt2">表格2</param>
        /// <param name="SameName">公共列</param>
        /// <param name="addName">增加的列</param>
        /// <param name="ShowName">表格1中增加显示的列</param>
        public static DataTable MegaTable(DataTable dt1, DataTable dt2, string SameName, string addName, string ShowName)
        {
            DataTable dt = new DataTable();
            if (dt1 != null)
            {
                dt = dt1.Copy();
            }
            if (!dt.Columns.Contains(SameName))
            {
                dt.Columns.Add(SameName);
            }
            int flg = 0;
            dt.Columns.Add(ShowName);
            if (dt2 == null)
            {
                return dt;
            }
            foreach (DataRow dr2 in dt2.Rows)
            {
                try
                {
                    string sametemp = dr2[SameName].ToString();
                    flg = 0;
                    // This is a linear search for each dt2 row, so the cost grows with the product
                    // of both row counts.
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        if (dt.Rows[j][SameName].ToString() == sametemp)
                        {
                            dt.Rows[j][ShowName] = dr2[addName];
                            flg = 1;
                            break;
                        }
                    }
                    if (flg == 0)
                    {
                        DataRow dr = dt.NewRow();
                        dr[SameName] = dr2[SameName];
                        dr[ShowName] = dr2[addName];
                        dt.Rows.Add(dr);
                    }

                }
                catch (Exception ex)
                {
                    CSysDebug.LogError(ex.Message);
                }
            }
            return dt;
        }

        /// <summary>
        /// 里程碑表格进行当前时间与之前时间同比比较量表格
        /// </summary>
        /// <param name="type">H:小时,D:天,M:月,Y:年</param>
        /// <param name="strColumnName">0:strcreatedate        时间   
        ///                             1：time               时间增量
        ///                             2：vlue               当前里程还变数据
        ///                             3：vusing             使用量
        ///                             4：vrate              使用量环比
        /// </param>
        public static DataTable RqmonthtomonthTable(string type, DataTable dtsrc, string[] strColumnName)
        {

            DataTable dt = RqUsingTable(type, dtsrc, strColumnName[0], strColumnName[1], strColumnName[2], strColumnName[3]);
            if (dt == null)
            {
                return null;
            }
            dt.Columns.Add(strColumnName[4], Type.GetType("System.Double"));
            double prevusing = 0; double nowusing = 0;
            for (int i = 0; i < dt.Rows.Count - 1; i++)
            {
                nowusing = Convert.ToDouble(dt.Rows[i][strColumnName[3]]);
                if (i == 0)
                {
                    prevusing = nowusing;
                }
                else
                {
                    prevusing = Convert.ToDouble(dt.Rows[i - 1][strColumnName[3]]);
                }
                if (prevusing == 0)
                {
                    prevusing = 1;
                }
                dt.Rows[i][strColumnName[4]] = ((nowusing - prevusing) * 100 / prevusing).ToString();
                dt.Rows[i][strColumnName[4]] = ((nowusing * 100) / prevusing).ToString();
            }
            if (dt.Rows.Count > 0)
            {
                dt.Rows.RemoveAt(dt.Rows.Count - 1);
            }
            return dt;
        }
        /// <summary>
        /// 里程碑表格进行当前时间与之前时间同比比较量表格
        /// </summary>
        /// <param name="type">H:小时,D:天,M:月,Y:年</param>
        /// <param name="dtprevsrc">上期参考</param>
        /// <param name="strColumnName">0:strcreatedate        时间   
        ///                             1：time               时间增量
        ///                             2：vlue               当前里程还变数据
        ///                             3：vusing             使用量
        ///                             4：vrate              使用量环比
        ///                             5：vusingpre          计划使用量
        /// 
        /// </param>
        public static DataTable RqyearandmonthTable(string type, DataTable dtsrc, DataTable dtprevsrc, string[] strColumnName)
        {

            DataTable dt = RqUsingTable(type, dtsrc, strColumnName[0], strColumnName[1], strColumnName[2], strColumnName[3]);
            if (dt == null)
            {
                return null;
            }
            DataTable dtpre = RqUsingTable(type, dtprevsrc, strColumnName[0], strColumnName[1], strColumnName[2], strColumnName[5]);
            dt.Columns.Add(strColumnName[4], Type.GetType("System.Double"));
            dt.Columns.Add(strColumnName[6], Type.GetType("System.Double"));
            // Decrementing j after Remove re-checks the column that moved into the freed index.
            for (int j = 0; dtpre != null && j < dtpre.Columns.Count; j++)
            {
                string columnname = dtpre.Columns[j].ColumnName;
                if (columnname != strColumnName[1] && columnname != strColumnName[5])
                {
                    dtpre.Columns.Remove(columnname);
                    j--;
                }
            }
            dt.Columns.Remove("ID");
            dt = MegaTable(dt, dtpre, strColumnName[1], strColumnName[5], strColumnName[5]);
            double prevusing = 0; double nowusing = 0;
            for (int i = 0; i < dt.Rows.Count - 1; i++)
            {
                try
                {
                    nowusing = Convert.ToDouble(dt.Rows[i][strColumnName[3]]);
                    if (i == 0)
                    {
                        prevusing = nowusing;
                    }
                    else
                    {
                        prevusing = Convert.ToDouble(dt.Rows[i - 1][strColumnName[3]]);
                    }
                    if (prevusing == 0)
                    {
                        prevusing = 1;
                    }
                    dt.Rows[i][strColumnName[4]] = ((nowusing - prevusing) * 100 / prevusing).ToString();
                }
                catch (Exception ex)
                {
                    CSysDebug.LogError(ex.Message);
                }
            }
            for (int i = 0; i < dt.Rows.Count - 1; i++)
            {
                try
                {
                    nowusing = Convert.ToDouble(dt.Rows[i][strColumnName[3]]);
                    prevusing = Convert.ToDouble(dt.Rows[i][strColumnName[5]]);
                    // Unlike the loop above, a previous-period usage of 0 is not replaced here, so
                    // the result is an infinite or NaN double rather than an exception.
                    dt.Rows[i][strColumnName[6]] = ((nowusing - prevusing) * 100 / prevusing).ToString();
                }
                catch (Exception ex)
                {
                    CSysDebug.LogError(ex.Message);
                }
            }
            // Walking backwards keeps indexes valid while the rows labelled InValid, from either
            // period, are removed.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                if (dt.Rows[i][strColumnName[1]].ToString() == "InValid")
                {
                    dt.Rows.RemoveAt(i);
                }
            }
            return dt;
        }

    }
}
