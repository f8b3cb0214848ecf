/*
 * Defines menu data types and process-wide static registries. SystemMenu describes a root menu
 * entry. SubMenu describes a function entry linked to its root through MenuID. JYSingleton holds
 * three shared dictionaries.
 */
using JYKernel;
using System.Collections.Generic;

namespace JYCommon
{
    /// <summary>
    /// 系统菜单根结构(根目录级菜单)
    /// </summary>
    public class SystemMenu
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Sort { get; set; }

    }
    /// <summary>
    /// 系统功能结构(子目录级菜单)
    /// </summary>
    public class SubMenu
    {
        public string ID { get; set; }
        public string TCode { get; set; }
        public string Title { get; set; }
        public string MenuID { get; set; }
        public string ModulesName { get; set; }
        public string Ico { get; set; }
        public string Sort { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// 临时使用存储
    /// </summary>
    public static class JYSingleton
    {
        /// <summary>
        /// Plugin and loaded-DLL registries map string keys to IPugins instances, and DicTcode maps
        /// string keys to submenu entries.
        /// </summary>
        public static Dictionary<string, IPugins> DicPugins = new Dictionary<string, IPugins>();
        public static Dictionary<string, IPugins> DicLoadDll = new Dictionary<string, IPugins>();
        public static Dictionary<string, SubMenu> DicTcode = new Dictionary<string,SubMenu>();
    }
}
