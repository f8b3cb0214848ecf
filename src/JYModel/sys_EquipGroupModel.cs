/*
 * Holds only the ID of an equipment group, read from the ID column of a row.
 */
using System;
using System.Data;

namespace JYModel
{
    /// <summary>
    /// 设备组（表 sys_EquipGroup）
    /// </summary>
    public class sys_EquipGroupModel
    {
        public int ID { get; set; }

        public void ReadDataRow(DataRow dr)
        {
            ID = Convert.ToInt32(dr["ID"]);
        }
    }
}
