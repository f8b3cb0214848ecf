/*
 * Holds one sys_Equip device row; ReadDataRow copies each column by name, numbers through Convert
 * and text through ToString.
 */
using System;
using System.Data;

namespace JYModel
{
    /// <summary>
    /// 设备（表 sys_Equip）
    /// </summary>
    public class sys_EquipModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 0:串口 1:TCP 2:GPRS
        /// </summary>
        public int LinkMode { get; set; }
        public string Serial { get; set; }
        public string Ip { get; set; }
        public int Ipport { get; set; }
        /// <summary>
        /// Refers to sys_EquipGroup.ID; sys_UserManager joins on it to list a user's devices.
        /// </summary>
        public int GroupID { get; set; }
        public string Team { get; set; }
        /// <summary>
        /// 0:DO 1:DI 2:惠更斯 3:惠更斯Modbus 4/5:泰森
        /// </summary>
        public int IOMode { get; set; }
        public int Addr { get; set; }
        public int Io { get; set; }
        public int IsTiming { get; set; }
        public double va { get; set; }
        public double vb { get; set; }
        public string ImageIndexOffLine { get; set; }
        public string ImageIndexOn { get; set; }
        public string ImageIndexOff { get; set; }

        public void ReadDataRow(DataRow dr)
        {
            ID = Convert.ToInt32(dr["ID"]);
            // ToString turns a null text cell into an empty string, while the Convert calls on
            // numeric columns throw on null.
            Name = dr["Name"].ToString();
            LinkMode = Convert.ToInt32(dr["LinkMode"]);
            Serial = dr["Serial"].ToString();
            Ip = dr["Ip"].ToString();
            Ipport = Convert.ToInt32(dr["Ipport"]);
            GroupID = Convert.ToInt32(dr["GroupID"]);
            Team = dr["Team"].ToString();
            IOMode = Convert.ToInt32(dr["IOMode"]);
            Addr = Convert.ToInt32(dr["Addr"]);
            Io = Convert.ToInt32(dr["Io"]);
            IsTiming = Convert.ToInt32(dr["IsTiming"]);
            va = Convert.ToDouble(dr["va"]);
            vb = Convert.ToDouble(dr["vb"]);
            ImageIndexOffLine = dr["ImageIndexOffLine"].ToString();
            ImageIndexOn = dr["ImageIndexOn"].ToString();
            ImageIndexOff = dr["ImageIndexOff"].ToString();
        }
    }
}
