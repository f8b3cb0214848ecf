using System;

namespace JYModel
{
    /// <summary>
    /// 设备定时（表 sys_EquipTiming）。WorkMode 1:每小时 2:每天 3:每周；
    /// DOState 0:未用 1:关 2:开；DOTime 为分钟；Week[0]周一…Week[6]周日
    /// </summary>
    public class sys_EquipTimingModel
    {
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public int WorkMode { get; set; }
        public int[] DOState = new int[4];
        public int[] DOTime = new int[4];
        public bool[] Week = new bool[7];
    }
}
