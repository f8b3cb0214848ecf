/*
 * Keeps program-wide tables of device groups, devices and their serial or TCP links, and runs one
 * background driver thread that does all device work in order. Any caller posts an operation with
 * AddOprParam into a concurrent queue. EquipTiming, started by InitEvent, drains that queue every
 * 20 ms through DealOprCodeQueue and then gives the devices a timing pass through DealTiming. An
 * Init operation closes the old links and rebuilds the tables from the logged-in user's data set,
 * then bumps frushlist[0].
 */
using JYMethord;
using System.Collections.Concurrent;
using System.Collections.Generic;
using JYModel;
using System;
using JYBLL;
using System.Data;
using TracerX;
using System.Threading;
using JYProtocol;
using JYModbus;

namespace JYCommon
{
    /// <summary>
    /// One queued operation: OprType selects the branch in DealOprCodeQueue, and ID holds a device
    /// ID or a group ID depending on that branch. TeamName narrows a group command to one team, and
    /// Cnt, Time1 and Time2 are passed unchanged to WriteDO.
    /// </summary>
    public class OprParam
    {
        public string OprType;
        public string TeamName;
        public int ID;
        public int Cnt;
        public int Time1;
        public int Time2;
        /// <summary>
        /// Fields a constructor does not take keep their defaults, 0 or null, and those zeros still
        /// reach WriteDO.
        /// </summary>
        public OprParam(string oprtype)
        {
            this.OprType = oprtype;

        }
        public OprParam(string oprtype, int id)
        {
            this.OprType = oprtype;
            this.ID = id;
        }
        public OprParam(string oprtype, int id, int time1)
        {
            this.OprType = oprtype;
            this.ID = id;
            this.Time1 = time1;
        }

        public OprParam(string oprtype, int id, int cnt, int time1, int time2)
        {
            this.OprType = oprtype;
            this.ID = id;

            this.Cnt = cnt;
            this.Time1 = time1;
            this.Time2 = time2;
        }

        public OprParam(string oprtype, int groupid, string teamname, int time1)
        {
            this.OprType = oprtype;
            this.ID = groupid;
            this.TeamName = teamname;
            this.Time1 = time1;
        }

        public OprParam(string oprtype, int groupid, string teamname, int cnt, int time1, int time2)
        {
            this.OprType = oprtype;
            this.ID = groupid;
            this.TeamName = teamname;

            this.Cnt = cnt;
            this.Time1 = time1;
            this.Time2 = time2;
        }

    }
    public static class SysRun
    {
        private static readonly Logger Log = Logger.GetLogger("FrmUserLogin");
        public static Dictionary<int, EquipGroupInfo> DicEquipGroupInfo = new Dictionary<int, EquipGroupInfo>();
        public static Dictionary<int, EquipInfo> DicEquipInfo = new Dictionary<int, EquipInfo>();
        public static Dictionary<String, CSerial> DicSerial = new Dictionary<string, CSerial>();
        public static Dictionary<String, CTCPClient> DicTCPClient = new Dictionary<string, CTCPClient>();
        public static Dictionary<String, CTCPServer> DicTCPServer = new Dictionary<string, CTCPServer>();
        public static ConcurrentQueue<OprParam> qOprParam = new ConcurrentQueue<OprParam>();

        /// <summary>
        /// Set by LoadAllInfo, where Tables[1] supplies the group rows and Tables[2] the device
        /// rows. It is left null when the user query returns null.
        /// </summary>
        public static DataSet dsEquipRTU = null;


        /// <summary>
        /// Replaced only while it is 0, so LoadAllInfo picks the first loaded device once and keeps
        /// that ID across later reloads.
        /// </summary>
        public static int SelectID = 0;

        /// <summary>
        /// Change counters: index 0 is incremented after each full reload, and index 6 after each
        /// processed operation and after device timing changes.
        /// </summary>
        public static int[] frushlist = new int[10];

        /// <summary>
        /// Every overload only enqueues. The work runs later on the driver thread, so callers
        /// return at once and get no result or error back.
        /// </summary>
        public static void AddOprParam(string oprtype)
        {
            qOprParam.Enqueue(new OprParam(oprtype));
        }
        public static void AddOprParam(string oprtype, int id)
        {
            qOprParam.Enqueue(new OprParam(oprtype, id));
        }
        public static void AddOprParam(string oprtype, int id, int time1)
        {
            qOprParam.Enqueue(new OprParam(oprtype, id, time1));
        }
        public static void AddOprParam(string oprtype, int id, int cnt, int time1, int time2)
        {
            qOprParam.Enqueue(new OprParam(oprtype, id, cnt, time1, time2));
        }

        public static void AddOprParam(string oprtype, int groupid, string teamname, int time1)
        {
            qOprParam.Enqueue(new OprParam(oprtype, groupid, teamname, time1));
        }
        public static void AddOprParam(string oprtype, int groupid, string teamname, int cnt, int time1, int time2)
        {
            qOprParam.Enqueue(new OprParam(oprtype, groupid, teamname, cnt, time1, time2));
        }

        /// <summary>
        /// Clearing before refilling drops groups and devices that are no longer in the data set. A
        /// duplicate ID keeps the last row. If the data set is null the method returns before
        /// clearing, so the old tables stay.
        /// </summary>
        private static void LoadAllInfo()
        {
            dsEquipRTU = new sys_UserManager().UserDataSet("A", LoginUser.UserID);
            if (dsEquipRTU == null)
            {
                return;
            }
            DataTable dt;
            dt = dsEquipRTU.Tables[1];
            DicEquipGroupInfo.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                sys_EquipGroupModel emodel = new sys_EquipGroupModel();
                emodel.ReadDataRow(dr);
                var egr = new EquipGroupInfo(emodel.ID, emodel);
                DicEquipGroupInfo[emodel.ID] = egr;
            }

            dt = dsEquipRTU.Tables[2];
            DicEquipInfo.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                sys_EquipModel emodel = new sys_EquipModel();
                emodel.ReadDataRow(dr);
                DicEquipInfo[emodel.ID] = new EquipInfo(emodel.ID, emodel);
                if (SelectID == 0)
                {
                    SelectID = emodel.ID;
                }

                // LinkMode 0 gives one CSerial per port name and LinkMode 1 gives one CTCPClient
                // per host and port, so devices on the same link share one object. Any other mode
                // gets no link.
                if (emodel.LinkMode == 0)
                {
                    if (!DicSerial.ContainsKey(emodel.Serial))
                    {
                        DicSerial[emodel.Serial] = new CSerial(emodel.Serial);
                        DicSerial[emodel.Serial].Init();
                    }
                }
                else if (emodel.LinkMode == 1)
                {
                    var tkey = emodel.Ip + "_" + emodel.Ipport;
                    if (!DicTCPClient.ContainsKey(tkey))
                    {
                        DicTCPClient[tkey] = new CTCPClient(emodel.Ip, emodel.Ipport);
                        DicTCPClient[tkey].Init();
                    }
                }

            }

        }

        /// <summary>
        /// Iterates DicEquipInfo, so it only sees devices loaded by an earlier LoadAllInfo.
        /// </summary>
        public static void LoadAllData()
        {
            foreach (var eqi in DicEquipInfo.Values)
            {
                eqi.LoadHistoryData();
            }
        }

        /// <summary>
        /// The Init entry is queued before the thread starts. The thread is a background thread, so
        /// it does not keep the process alive on exit.
        /// </summary>
        public static void InitEvent()
        {
            AddOprParam("Init");
            var EquipThread = new Thread(EquipTiming)
            {
                IsBackground = true
            };
            EquipThread.Start();

        }

        /// <summary>
        /// Config files are read first so the links opened by LoadAllInfo use current settings. The
        /// old links are closed and cleared beforehand because LoadAllInfo only creates a link
        /// whose key is absent.
        /// </summary>
        private static void Initializer()
        {
            using (Log.InfoCall("初始化所有设备信息、配置信息"))
            {
                CSerial.getInfo();
                CTCPClient.getInfo();
                CParam.getInfo();
                foreach (var cs in DicSerial.Values)
                {
                    cs.Close();
                }
                foreach (var cc in DicTCPClient.Values)
                {
                    cc.Close();
                }
                DicSerial.Clear();
                DicTCPClient.Clear();
                DicTCPServer.Clear();

                SysRun.LoadAllInfo();
                SysRun.LoadAllData();
                frushlist[0]++;
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Device commands act only if ID is in DicEquipInfo, and unknown IDs are ignored. Group
        /// commands act on every device whose GroupID equals ID, and team commands also require
        /// Team to equal TeamName. frushlist[6] is incremented for every code, including unknown
        /// types.
        /// </summary>
        private static void DealOprCodeQueue(OprParam code)
        {
            switch (code.OprType)
            {
                case CDefString.Init:
                    Initializer();
                    break;
                case CDefString.opr_open:
                case CDefString.opr_close:
                case CDefString.opr_dir:
                case CDefString.opr_closeone:
                case CDefString.opr_openone:
                case CDefString.opr_openmore:
                    if (DicEquipInfo.ContainsKey(code.ID))
                    {
                        DicEquipInfo[code.ID].WriteDO(code.OprType, code.Cnt, code.Time1, code.Time2);
                    }
                    break;
                case CDefString.opr_Gopen:
                case CDefString.opr_Gclose:
                case CDefString.opr_Gdir:
                case CDefString.opr_Gcloseone:
                case CDefString.opr_Gopenone:
                case CDefString.opr_Gopenmore:
                    foreach (var d in DicEquipInfo.Values)
                    {
                        if (d.model.GroupID == code.ID)
                        {
                            // WriteDO receives the operation name without its first character,
                            // once for each matching device.
                            d.WriteDO(code.OprType.Substring(1), code.Cnt, code.Time1, code.Time2);
                        }
                    }
                    break;
                case CDefString.opr_Topen:
                case CDefString.opr_Tclose:
                case CDefString.opr_Tdir:
                case CDefString.opr_Tcloseone:
                case CDefString.opr_Topenone:
                case CDefString.opr_Topenmore:
                    foreach (var d in DicEquipInfo.Values)
                    {
                        if (d.model.GroupID == code.ID &&
                            d.model.Team == code.TeamName)
                        {
                            d.WriteDO(code.OprType.Substring(1), code.Cnt, code.Time1, code.Time2);
                        }
                    }
                    break;
                default:
                    break;

            }
            frushlist[6]++;

        }
        /// <summary>
        /// Because i accumulates, once a device returns nonzero, frushlist[6] is bumped for it and
        /// for each later device while the sum stays nonzero. The pass stops as soon as an
        /// operation is queued, and the next pass starts again at the first device.
        /// </summary>
        private static void DealTiming()
        {
            int i = 0;
            foreach (var d in DicEquipInfo.Values)
            {
                i += d.DealTiming();
                if (i != 0)
                {
                    frushlist[6]++;
                }
                if (qOprParam.Count != 0)
                {
                    return;
                }
            }

        }
        /// <summary>
        /// If the first Initializer fails, the error is logged, the 5 s pause is skipped and the
        /// loop still runs. Each 20 ms cycle drains the whole queue before a timing pass. An
        /// exception inside the loop is not caught here and ends the thread.
        /// </summary>
        public static void EquipTiming()
        {
            Log.Info("驱动线程启动");
            try
            {
                Initializer();
                Thread.Sleep(5000);
            }
            catch (Exception ex)
            {
                Log.Error("初始化失败：" + ex.Message);
            }
            OprParam code;
            while (true)
            {
                Thread.Sleep(20);
                while (qOprParam.TryDequeue(out code))
                {
                    DealOprCodeQueue(code);
                }
                DealTiming();
            }
        }
    }

}
