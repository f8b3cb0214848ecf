/*
 * Builds sys_EquipTimingModel objects from the sys_EquipTiming rows of one device and state, in ID
 * order, mapping numbered columns onto the model's zero-based arrays.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JYDAL;
using JYModel;

namespace JYBLL
{
    public class sys_EquipTimingManager
    {
        /// <summary>
        /// 取设备某状态的定时表
        /// </summary>
        public List<sys_EquipTimingModel> GetEquipTimingModel(string state, int equipId)
        {
            var list = new List<sys_EquipTimingModel>();
            DataTable dt = DBHelp.Query("SELECT * FROM sys_EquipTiming WHERE State=@p0 AND EquipID=@p1 ORDER BY ID", state, equipId);
            foreach (DataRow dr in dt.Rows)
            {
                var wt = new sys_EquipTimingModel();
                wt.BeginTime = Convert.ToDateTime(dr["BeginTime"]);
                wt.EndTime = Convert.ToDateTime(dr["EndTime"]);
                wt.WorkMode = Convert.ToInt32(dr["WorkMode"]);
                // DOState1 to DOState4 and DOTime1 to DOTime4 land at indexes 0 to 3, and Week1 to
                // Week7 at 0 to 6, matching the array sizes the model allocates.
                for (int i = 0; i < 4; i++)
                {
                    wt.DOState[i] = Convert.ToInt32(dr["DOState" + (i + 1)]);
                    wt.DOTime[i] = Convert.ToInt32(dr["DOTime" + (i + 1)]);
                }
                for (int i = 0; i < 7; i++)
                {
                    // A null cell in any of these columns makes Convert throw.
                    wt.Week[i] = Convert.ToBoolean(dr["Week" + (i + 1)]);
                }
                list.Add(wt);
            }
            return list;
        }
    }
}
