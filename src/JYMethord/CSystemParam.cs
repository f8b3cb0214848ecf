/*
 * Loads and saves the database provider and connection string, kept DES-encrypted as attributes of
 * a SystemParam root in Config\JY_SystemParam.xml, and hands them to DBHelp. getInfo decrypts them
 * and calls DefaultSet, and setInfo encrypts the current values with the same key.
 */
using System;
using System.IO;
using System.Xml;
using JYDbUtility;
using JYDAL;

namespace JYMethord
{
    public static class CSystemParam
    {
        public static Int32 DbProvider ;
        public static String DbConnStr ;

        /// <summary>
        /// Only Access and Sql connections are tested; if the test fails, the default Mdb
        /// connection replaces both values. Any other provider passes through untested, and DBHelp
        /// always gets the final pair.
        /// </summary>
        public static void DefaultSet()
        {
            if (DbProvider == (int)DbProviderType.Access ||
                DbProvider == (int)DbProviderType.Sql)
            {
                if (!DbProviderInfo.TestDB((DbProviderType)DbProvider, DbConnStr))
                {
                    DbConnStr = DbProviderInfo.dbDefaultConnStr[(int)DbProviderType.Mdb];
                    DbProvider = (int)DbProviderType.Mdb;
                }
            }
            DBHelp.ConnStr = DbConnStr;
            DBHelp.ProviderType = (DbProviderType)DbProvider;
        }

        public static void getInfo()
        {
            try
            {
                String path = AppDomain.CurrentDomain.BaseDirectory + @"Config\JY_SystemParam.xml";
                // A missing file returns before DefaultSet, so this call does not set DBHelp.
                if (!File.Exists(path))
                {
                    return;
                }

                var xDoc = new XmlDocument();
                xDoc.Load(path);
                XmlNode node = xDoc.DocumentElement;
                if (node.Name.Trim().Equals("SystemParam"))
                {
                    DbProvider = Convert.ToInt32(DES.DESDecrypt(node.Attributes["DbProvider"].Value,despass));
                    DbConnStr = DES.DESDecrypt(node.Attributes["DbConnStr"].Value, despass);
                }

                DefaultSet();
            }
            catch (Exception ex)
            {
                CSysDebug.LogError("JY_SystemParam.xml 读取失败：" + ex.Message);
                // DefaultSet also runs after a read or decrypt failure, with whatever values the
                // fields hold at that point.
                DefaultSet();
            }
        }

        public static void setInfo()
        {
            try
            {
                String path = AppDomain.CurrentDomain.BaseDirectory + @"Config\JY_SystemParam.xml";

                var xmlDoc = new XmlDocument();
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
                xmlDoc.AppendChild(xmldecl);
                XmlElement root = xmlDoc.CreateElement("", "SystemParam", "");
                // Both values go through DESEncrypt with despass so that getInfo can reverse them.
                root.SetAttribute("DbProvider", JYMethord.DES.DESEncrypt(DbProvider.ToString(), despass));
                root.SetAttribute("DbConnStr", JYMethord.DES.DESEncrypt(DbConnStr, despass));
                xmlDoc.AppendChild(root);
                xmlDoc.Save(path);
                xmlDoc = null;
            }
            catch (Exception ex)
            {
                CSysDebug.LogError("JY_SystemParam.xml 保存失败：" + ex.Message);
            }
        }
        /// <summary>
        /// Key for both DESEncrypt and DESDecrypt; a file written with another key cannot be read
        /// back.
        /// </summary>
        private static string despass = "CHANGEME";

    }
}
