/*
 * Reads and writes device readings in s_equipdata through DBHelp. DataCalc gathers the newest row
 * of every DataKey level for one device; InsertDataExec appends history rows and keeps a single
 * DataKey 6 row per device.
 */
using System.Data;
using JYDAL;
using JYModel;

namespace JYBLL
{
    /// <summary>
    /// s_equipdata: DataKey 0 年 1 月 2 天 3 小时 4 十分钟 5 一分钟 6 当前值
    /// </summary>
    public class sys_EquipDataManager
    {
        /// <summary>
        /// 七个表，依DataKey 0…6，各含该设备该级最新的一行。where 只有 ""（不另加条件）一种
        /// </summary>
        public DataSet DataCalc(string where, int equipId)
        {
            var ds = new DataSet();
            for (int key = 0; key <= 6; key++)
            {
                // A level with no rows yields an empty table, so the DataSet still holds seven
                // tables.
                DataTable dt = DBHelp.Query("SELECT * FROM s_equipdata WHERE ID=(SELECT MAX(ID) FROM s_equipdata WHERE Equipid=@p0 AND DataKey=@p1)", equipId, key);
                dt.TableName = key.ToString();
                ds.Tables.Add(dt);
            }
            return ds;
        }

        /// <summary>
        /// level 0…5 插入该级一行；每次调用（含10）都更新当前值行
        /// </summary>
        public void InsertDataExec(int level, sys_EquipDataModel data)
        {
            const string insert = "INSERT INTO s_equipdata (Equipid, DataKey, DIDO, AIAO, CreateDate) VALUES (@p0, @p1, @p2, @p3, @p4)";
            if (level >= 0 && level <= 5)
            {
                DBHelp.Execute(insert, data.Equipid, level, data.DIDO, data.AIAO, data.CreateDate);
            }
            object[] current = { data.Equipid, 6, data.DIDO, data.AIAO, data.CreateDate };
            // ExecuteNonQuery returns 0 when no current row exists yet, as on a device's first
            // reading, and the same array then inserts it; reusing it keeps @p0 to @p4 aligned in
            // both statements.
            if (DBHelp.Execute("UPDATE s_equipdata SET DIDO=@p2, AIAO=@p3, CreateDate=@p4 WHERE Equipid=@p0 AND DataKey=@p1", current) == 0)
            {
                DBHelp.Execute(insert, current);
            }
        }
    }
}
