/*
 * Holds the polling times as static fields and loads or saves them as attributes of a Param root
 * in Config\JY_Param.xml under the application directory. The image size fields are not part of
 * the file.
 */
using System;
using TracerX;
using System.Xml;
using System.IO;

namespace JYCommon
{
    public static class CParam
    {
        private static readonly Logger Log = Logger.GetLogger("CParam");
        /// <summary>
        /// These defaults stay in force when the file is missing or cannot be read.
        /// </summary>
        public static Int32 CDITime = 0;
        public static Int32 CDOTime = 10;
        public static Int32 CAITime = 3;

        public static Int32 ImageSizeH = 80;
        public static Int32 ImageSizeW = 80;

        public static void DefaultSet()
        {
        }

        /// <summary>
        /// A missing file returns silently, and a root with another name skips parsing but still
        /// logs. A missing or non-numeric attribute throws, which is caught and logged, and fields
        /// read before it keep their new values.
        /// </summary>
        public static void getInfo()
        {

            using (Log.InfoCall("加载基本参数"))
            {
                try
                {
                    String path = System.AppDomain.CurrentDomain.BaseDirectory + @"Config\JY_Param.xml";
                    if (!File.Exists(path))
                    {
                        return;
                    }

                    var xDoc = new XmlDocument();
                    xDoc.Load(path);
                    XmlNode node = xDoc.DocumentElement;
                    if (node.Name.Trim().Equals("Param"))
                    {
                        CDITime = Convert.ToInt32(node.Attributes["CDITime"].Value);

                        CDOTime = Convert.ToInt32(node.Attributes["CDOTime"].Value);

                        CAITime = Convert.ToInt32(node.Attributes["CAITime"].Value);
                        // A CDOTime of 0 in the file becomes 60, while CDITime and CAITime keep 0.
                        if (CDOTime == 0)
                        {
                            CDOTime = 60;
                        }

                    }
                    DefaultSet();
                    Log.Info("【DI刷新时间】" + CDITime + " 【DO刷新时间】" + CDOTime);
                }
                catch (Exception e)
                {
                    Log.Error("读取失败：" + e.Message);
                }
            }
        }

        /// <summary>
        /// Overwrites the whole file with a GBK declaration. If the Config folder does not exist,
        /// Save throws and the error is only logged.
        /// </summary>
        public static void setInfo()
        {
            try
            {
                String path = System.AppDomain.CurrentDomain.BaseDirectory + @"Config\JY_Param.xml";

                var xmlDoc = new XmlDocument();
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
                xmlDoc.AppendChild(xmldecl);
                XmlElement root = xmlDoc.CreateElement("", "Param", "");

                root.SetAttribute("CDITime", CDITime.ToString());
                root.SetAttribute("CDOTime", CDOTime.ToString());
                root.SetAttribute("CAITime", CAITime.ToString());
                xmlDoc.AppendChild(root);
                xmlDoc.Save(path);
                xmlDoc = null;
            }
            catch (Exception e)
            {
                Log.Error("写入失败：" + e.Message);
            }
        }
    }
}
