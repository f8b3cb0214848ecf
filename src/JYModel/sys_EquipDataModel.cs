/*
 * Holds one s_equipdata reading; ReadDataRow fills it from a query row by column name and Copy
 * takes all four values from another instance.
 */
using System;
using System.Data;

namespace JYModel
{
    /// <summary>
    /// 设备数据（表 s_equipdata）
    /// </summary>
    public class sys_EquipDataModel
    {
        public int Equipid { get; set; }
        public bool DIDO { get; set; }
        public double AIAO { get; set; }
        public DateTime CreateDate { get; set; }

        public void ReadDataRow(DataRow dr)
        {
            Equipid = Convert.ToInt32(dr["Equipid"]);
            // Convert.ToBoolean takes a numeric cell as 0 for false and any other number for true.
            DIDO = Convert.ToBoolean(dr["DIDO"]);
            AIAO = Convert.ToDouble(dr["AIAO"]);
            CreateDate = Convert.ToDateTime(dr["CreateDate"]);
        }

        public void Copy(sys_EquipDataModel src)
        {
            Equipid = src.Equipid;
            DIDO = src.DIDO;
            AIAO = src.AIAO;
            CreateDate = src.CreateDate;
        }
    }
}
