/*
 * Loads one user with the user's equipment groups and the devices in them as a three-table
 * DataSet, one DBHelp query per table.
 */
using System.Data;
using JYDAL;

namespace JYBLL
{
    public class sys_UserManager
    {
        /// <summary>
        /// 用户数据集：Tables[0]用户，Tables[1]其设备组，Tables[2]组内设备；用户不存在时为null。
        /// type 只有 "A"（全部）一种
        /// </summary>
        public DataSet UserDataSet(string type, int userId)
        {
            DataTable user = DBHelp.Query("SELECT * FROM sys_User WHERE ID=@p0", userId);
            if (user.Rows.Count == 0)
            {
                return null;
            }
            var ds = new DataSet();
            ds.Tables.Add(user);
            ds.Tables.Add(DBHelp.Query("SELECT * FROM sys_EquipGroup WHERE UserID=@p0 ORDER BY ID", userId));
            // The join keeps only devices whose GroupID is a group owned by this user.
            ds.Tables.Add(DBHelp.Query("SELECT e.* FROM sys_Equip e INNER JOIN sys_EquipGroup g ON e.GroupID=g.ID WHERE g.UserID=@p0 ORDER BY e.ID", userId));
            return ds;
        }
    }
}
