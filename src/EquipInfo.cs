/*
 * Holds one field device's settings, its latest reading and seven history slots, and polls the
 * device through serial or TCP connection objects shared in SysRun dictionaries. A caller builds
 * it from a device model, may call LoadHistoryData to seed the slots from the database, and then
 * calls DealTiming() repeatedly. DealTiming() picks a polling routine by IOMode and lets it read
 * only once per period from CParam. A successful read updates Isonline, Isonoff or AIAO and hands
 * nowdata to Updatedata, which refreshes the history slots and inserts a database row. For DO
 * devices the timed schedules can also switch the coil. The poll methods return 1 to report a
 * change and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JYModel;
using JYBLL;
using JYMethord;

namespace JYCommon
{
    /// <summary>
    /// 设备信息类
    /// </summary>
    public class EquipInfo
    {
        /// <summary>
        /// 设备模型
        /// </summary>
        public sys_EquipModel model = new sys_EquipModel();

        /// <summary>
        /// 设备当前数据
        /// </summary>
        public sys_EquipDataModel nowdata = new sys_EquipDataModel();

        /// <summary>
        /// 设备数据历史
        /// </summary>
        public sys_EquipDataModel[] datahistory = new sys_EquipDataModel[7];

        /// <summary>
        /// 设备开关状态
        /// </summary>
        public bool Isonoff;

        /// <summary>
        /// True once a read has succeeded. It is cleared only after reads keep failing for longer
        /// than the timeout, or by WriteHoldingReg.
        /// </summary>
        public bool Isonline;

        /// <summary>
        /// Device id, used for loading schedules and history and stamped into every data record.
        /// </summary>
        public int id;
        /// <summary>
        /// Time of the last poll. The periodic methods compare its period bucket with the current
        /// one to decide whether to read again.
        /// </summary>
        private DateTime PrevAskTime;

        /// <summary>
        /// Time of the last successful read. Offline timeouts are measured from here.
        /// </summary>
        private DateTime LastLinkTime;
        /// <summary>
        /// Schedules are loaded once, in the constructor. Schedule edits in the database take
        /// effect only in a new instance.
        /// </summary>
        private List<sys_EquipTimingModel> WorkTimes;

        /// <summary>
        /// 构造函数初始化数据
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        public EquipInfo(int id, sys_EquipModel model)
        {
            this.id = id;
            this.model = model;
            // Loads the timed switching schedules for this device. DODealTiming scans them on
            // every call.
            WorkTimes = new sys_EquipTimingManager().GetEquipTimingModel("1",id);

            // Set an hour back so that the first period check normally lands in a different bucket
            // and polls at once.
            PrevAskTime = DateTime.Now.AddHours(-1);
            LastLinkTime = DateTime.Now.AddHours(-1);

            Isonline = false;
            nowdata = new sys_EquipDataModel();
            // Every slot is dated 2000-01-01, so the first Updatedata sees a year change and fills
            // slots 0 to 3.
            for (int i = 0; i < datahistory.Length; i++)
            {
                datahistory[i] = new sys_EquipDataModel();
                datahistory[i].CreateDate = new DateTime(2000, 1, 1);
            }
        }

        /// <summary>
        /// 加载历史数据
        /// </summary>
        public void LoadHistoryData()
        {
            try
            {
                // Expects seven tables, in the key order listed below, each holding at most the
                // latest row for that level.
                DataSet ds = new sys_EquipDataManager().DataCalc("", id);

                // s_equipdata: key=0 年历史数据  key=1 月历史数据  key=2 天历史数据  key=3 小时历史数据 
                // key=4 十分钟历史数据   key=5 一分钟历史数据   key=6 当前值
                if (ds != null)
                {
                    // Any other table count leaves the history slots with their constructor
                    // defaults.
                    if (ds.Tables.Count == 7)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // Only the first row of each table is read.
                            datahistory[0].ReadDataRow(ds.Tables[0].Rows[0]);
                        }

                        if (ds.Tables[1].Rows.Count > 0)
                        {
                            datahistory[1].ReadDataRow(ds.Tables[1].Rows[0]);
                        }

                        if (ds.Tables[2].Rows.Count > 0)
                        {
                            datahistory[2].ReadDataRow(ds.Tables[2].Rows[0]);
                        }

                        if (ds.Tables[3].Rows.Count > 0)
                        {
                            datahistory[3].ReadDataRow(ds.Tables[3].Rows[0]);
                        }

                        if (ds.Tables[4].Rows.Count > 0)
                        {
                            datahistory[4].ReadDataRow(ds.Tables[4].Rows[0]);
                        }

                        if (ds.Tables[5].Rows.Count > 0)
                        {
                            datahistory[5].ReadDataRow(ds.Tables[5].Rows[0]);
                        }

                        if (ds.Tables[6].Rows.Count > 0)
                        {
                            datahistory[6].ReadDataRow(ds.Tables[6].Rows[0]);
                            // The current-value row also seeds nowdata, which is a separate object
                            // from slot 6.
                            nowdata.ReadDataRow(ds.Tables[6].Rows[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed load leaves the history as it was.
                CSysDebug.LogError("读取设备" + model.Name + "信息失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="dtemp"></param>
        public void Updatedata(sys_EquipDataModel dtemp)
        {
            // Keeps the caller's object, not a copy. The read methods pass nowdata itself back in.
            nowdata = dtemp;

            // Level code handed to InsertDataExec. It stays 10 when the sample falls in the same
            // minute as slot 5.
            int level = 10;
            // s_equipdata: key=0 年历史数据  key=1 月历史数据  key=2 天历史数据  key=3 小时历史数据 
            // key=4 十分钟历史数据   key=5 一分钟历史数据   key=6 当前值
            if (dtemp.CreateDate.Year != datahistory[0].CreateDate.Year)
            {
                //拷贝历年数据
                datahistory[0].Copy(dtemp);
                //拷贝月历史数据
                datahistory[1].Copy(dtemp);
                //拷贝天历史数据
                datahistory[2].Copy(dtemp);
                //拷贝小时历史数据
                datahistory[3].Copy(dtemp);

                // The branches test from the coarsest level to the finest, and the first
                // difference wins. Example: slots dated 10:23 and a sample at 10:27 reach the
                // minute branch, so level=5. A sample at 10:31 differs in ten-minute bucket
                // (3 vs 2), so level=4. A sample at 11:05 differs in hour, so slot 3 is copied
                // and level=3.
                level = 0;
            }
            else if (dtemp.CreateDate.Month != datahistory[1].CreateDate.Month)
            {
                //拷贝月历史数据
                datahistory[1].Copy(dtemp);
                //拷贝天历史数据
                datahistory[2].Copy(dtemp);
                //拷贝小时历史数据
                datahistory[3].Copy(dtemp);
                level = 1;
            }
            else if (dtemp.CreateDate.Day != datahistory[2].CreateDate.Day)
            {
                //拷贝天历史数据
                datahistory[2].Copy(dtemp);
                //拷贝小时历史数据
                datahistory[3].Copy(dtemp);
                level = 2;
            }
            else if (dtemp.CreateDate.Hour != datahistory[3].CreateDate.Hour)
            {
                //拷贝小时历史数据
                datahistory[3].Copy(dtemp);
                level = 3;
            }
            else if (dtemp.CreateDate.Minute / 10 != datahistory[4].CreateDate.Minute / 10)
            {
                //拷贝10分钟历史数据
                datahistory[4].Copy(dtemp);
                level = 4;
            }
            else if (dtemp.CreateDate.Minute != datahistory[5].CreateDate.Minute)
            {
                //拷贝1分钟历史数据
                datahistory[5].Copy(dtemp);
                level = 5;
            }
            // Runs on every call, including when level is still 10.
            new sys_EquipDataManager().InsertDataExec(level, dtemp);
        }

        /// <summary>
        /// 读取状态图片
        /// </summary>
        /// <returns></returns>
        public string ReadStateImage()
        {
            // An offline device shows the offline image, whatever its mode.
            if (Isonline == false)
            {
                return model.ImageIndexOffLine;
            }
            else
            {
                // DO and DI devices map the on/off state to the same pair of images.
                if (model.IOMode == 0)//DO
                {
                    if (Isonoff == false)
                    {
                       return model.ImageIndexOff;
                    }
                    else
                    {
                       return model.ImageIndexOn;
                    }
                }
                else if (model.IOMode == 1)//DI
                {
                    if (Isonoff == false)
                    {
                        return model.ImageIndexOff;
                    }
                    else
                    {
                        return model.ImageIndexOn;
                    }
                }
                // Devices in any other mode (the analog ones) always show the on image while
                // online.
                return model.ImageIndexOn;
            }
        }

        /// <summary>
        /// 呀读取设备参数
        /// </summary>
        /// <returns></returns>
        public int ReadDIDOState()
        {
            // The -101 default is kept for GPRS, unknown link modes and IOModes other than 0 and
            // 1, and then falls into the failure branch.
            int ret = -101;
            if (model.LinkMode == 0)//串口
            {
                // Creates the port object and calls Init the first time a port is used. Every
                // device on the same port shares that object.
                if (!SysRun.DicSerial.ContainsKey(model.Serial))
                {
                    SysRun.DicSerial[model.Serial] = new CSerial(model.Serial);
                    SysRun.DicSerial[model.Serial].Init();
                }
                if (model.IOMode == 1)
                {
                    // DI devices read a discrete input and DO devices read a coil. Addr is cast to
                    // a byte and Io to a ushort.
                    ret = SysRun.DicSerial[model.Serial].ReadDIOnoff((byte)model.Addr, (ushort)model.Io);
                }
                else if (model.IOMode == 0)
                {
                    ret = SysRun.DicSerial[model.Serial].ReadCoilOnoff((byte)model.Addr, (ushort)model.Io);
                }
            }
            else if (model.LinkMode == 1)//TCP
            {
                // TCP connections are shared by every device with the same ip and port.
                string key = model.Ip + "_" + model.Ipport.ToString();
                if (!SysRun.DicTCPClient.ContainsKey(key))
                {
                    SysRun.DicTCPClient[key] = new CTCPClient(model.Ip, model.Ipport);
                    SysRun.DicTCPClient[key].Init();
                }
                if (model.IOMode == 1)
                {
                    ret = SysRun.DicTCPClient[key].ReadDIOnoff((byte)model.Addr, (ushort)model.Io);
                }
                else if (model.IOMode == 0)
                {
                    ret = SysRun.DicTCPClient[key].ReadCoilOnoff((byte)model.Addr, (ushort)model.Io);
                }
            }
            else if (model.LinkMode == 2)//GPRS
            {
            }
            // r becomes 1 when the device comes online, when its on/off state flips, or when it
            // goes offline.
            int r = 0;
            // 0 means the point read as off.
            if (ret == 0)
            {
                if (Isonline == false)
                {
                    r=1;
                }
                else
                {
                    if (Isonoff == true)
                    {
                        r= 1;
                    }
                }
                Isonline = true;
                LastLinkTime = DateTime.Now;
                Isonoff = false;
                nowdata.DIDO = Isonoff;
                nowdata.Equipid = id;
                nowdata.CreateDate = System.DateTime.Now;
                // Every successful read is stored, whether or not the state changed, so Updatedata
                // inserts a row each poll.
                Updatedata(nowdata);
            }
            else if (ret == 1)
            {
                if (Isonline == false)
                {
                    r=1;
                }
                else
                {
                    if (Isonoff == false)
                    {
                        r= 1;
                    }
                }
                Isonline = true;
                LastLinkTime = DateTime.Now;
                Isonoff = true;
                nowdata.DIDO = Isonoff;
                nowdata.Equipid = id;
                nowdata.CreateDate = System.DateTime.Now;
                Updatedata(nowdata);
            }
            else
            {
                // Any other return counts as a failed read.
                CSysDebug.LogWarn("读取设备【 "+model.Name+" 】信息失败");
                if (Isonline == true)
                {
                    if (model.IOMode == 1)
                    {
                        // The device stays online until five poll periods plus 5 s have passed
                        // since the last success. For example, CDITime 10 gives 55 s.
                        if (LastLinkTime.AddSeconds(5 * CParam.CDITime + 5) < DateTime.Now)
                        {
                            Isonline = false;
                        }
                    }
                    else if (model.IOMode == 0)
                    {
                        // DO devices use their own period, CDOTime, for the same timeout.
                        if (LastLinkTime.AddSeconds(5 * CParam.CDOTime +5) < DateTime.Now)
                        {
                            Isonline = false;
                        }
                    }

                    // Reports a change only on the transition to offline, not on each failed read.
                    if (Isonline == false)
                    {
                        r=1;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// 写保持寄存器
        /// </summary>
        /// <param name="regstart"></param>
        /// <param name="regnum"></param>
        /// <param name="srcbyte"></param>
        public void WriteHoldingReg(UInt16 regstart, UInt16 regnum, byte[] srcbyte)
        {
            int ret = -1;

            // Each Io channel owns a block of five registers. For example, Io 2 with regstart 3
            // writes from register 13. The sum is cast to UInt16.
            regstart = (UInt16)(model.Io * 5 + regstart);

            if (model.LinkMode == 0)//串口
            {
                if (!SysRun.DicSerial.ContainsKey(model.Serial))
                {
                    SysRun.DicSerial[model.Serial] = new CSerial(model.Serial);
                    SysRun.DicSerial[model.Serial].Init();
                }
                // Addr is cast to a byte, as in the read routines.
                ret = SysRun.DicSerial[model.Serial].WriteHoldingReg((byte)model.Addr, regstart, regnum, srcbyte);
            }
            else if (model.LinkMode == 1)//TCP
            {
                string key = model.Ip + "_" + model.Ipport.ToString();
                if (!SysRun.DicTCPClient.ContainsKey(key))
                {
                    SysRun.DicTCPClient[key] = new CTCPClient(model.Ip, model.Ipport);
                    SysRun.DicTCPClient[key].Init();
                }
                ret = SysRun.DicTCPClient[key].WriteHoldingReg((byte)model.Addr, regstart, regnum, srcbyte);
            }
            else if (model.LinkMode == 2)//GPRS
            {
            }
            // Sets the online flag straight from the write's return code.
            if (ret != 0)
            {
                Isonline = true;
            }
            else
            {
                Isonline = false;
            }
        }

        /// <summary>
        /// 写DO状态
        /// </summary>
        /// <param name="onoff"></param>
        private void WriteDOState(bool onoff)
        {
            if (model.LinkMode == 0)
            {
                if (!SysRun.DicSerial.ContainsKey(model.Serial))
                {
                    SysRun.DicSerial[model.Serial] = new CSerial(model.Serial);
                    SysRun.DicSerial[model.Serial].Init();
                }
                // The write result is not checked, and Isonoff is not changed here. The new state
                // is learned on the next read.
                SysRun.DicSerial[model.Serial].WriteCoilOnoff((byte)model.Addr, (ushort)model.Io, onoff);
            }
            else if (model.LinkMode == 1)
            {
                string key = model.Ip + "_" + model.Ipport.ToString();
                if (!SysRun.DicTCPClient.ContainsKey(key))
                {
                    SysRun.DicTCPClient[key] = new CTCPClient(model.Ip, model.Ipport);
                    SysRun.DicTCPClient[key].Init();
                }
                SysRun.DicTCPClient[key].WriteCoilOnoff((byte)model.Addr, (ushort)model.Io, onoff);
            }
            else if (model.LinkMode == 2)
            {
            }
            // Backdates the last poll by CDOTime+1 seconds, so the next DODealTiming call lands in
            // a new period and reads the coil back at once.
            PrevAskTime = DateTime.Now.AddSeconds(-CParam.CDOTime - 1);
        }

        /// <summary>
        /// 执行DO指令 OPEN CLOSE DIR CLOSEONE OPENONE OPRMORE
        /// </summary>
        /// <param name="oprtype"></param>
        public void WriteDO(string oprtype, int cnt, int time1, int time2)
        {
            // Unrecognised commands do nothing. cnt, time1 and time2 are used only by the register
            // commands and are cast to ushort.
            switch (oprtype)
            {
                case CDefString.opr_open:
                    WriteDOState(true);
                    break;
                case CDefString.opr_close:
                    WriteDOState(false);
                    break;
                case CDefString.opr_dir:
                    // Toggles from the last state that was read, not from the device's live state.
                    WriteDOState(!Isonoff);
                    break;

                case CDefString.opr_closeone:
                    {
                        ushort[] temp = new ushort[2];
                        // CLOSEONE writes two registers starting at offset 3 of this channel's
                        // block: the value 4, then time1.
                        temp[0] = 4;
                        temp[1] = (ushort)time1;
                        WriteHoldingReg(3, 2, CMethord.ushorttobyte(temp));

                    }
                    break;
                case CDefString.opr_openone:
                    {
                        ushort[] temp = new ushort[2];
                        // OPENONE uses the same two registers as CLOSEONE but writes 2 as its
                        // first value.
                        temp[0] = 2;
                        temp[1] = (ushort)time1;
                        WriteHoldingReg(3, 2, CMethord.ushorttobyte(temp));
                    }
                    break;
                case CDefString.opr_openmore:
                    {
                        // OPRMORE writes three registers from offset 0 of the channel block: cnt,
                        // time1, time2.
                        ushort[] temp = new ushort[3];
                        temp[0] = (ushort)cnt;
                        temp[1] = (ushort)time1;
                        temp[2] = (ushort)time2;
                        WriteHoldingReg(0, 3, CMethord.ushorttobyte(temp));
                    }
                    break;
            }
        }

        /// <summary>
        /// 处理输出时间段 0:stop 1:start 2:nochange
        /// </summary>
        /// <param name="wt"></param>
        /// <returns></returns>
        public int DealTiming(sys_EquipTimingModel wt)
        {
            // Returns 0 for stop, 1 for start and 2 for no change.
            DateTime ndt = DateTime.Now;
            // Outside the BeginTime..EndTime validity range the schedule does nothing.
            if (ndt < wt.BeginTime || ndt > wt.EndTime)
            {
                return 2;
            }
            // WorkMode 1 repeats hourly. Only DOTime mod 60 counts, so DOTime 125 fires at minute
            // 5 of every hour.
            if (wt.WorkMode == 1)
            {
                int min = ndt.Minute;
                for (int i = 0; i < 4; i++)
                {
                    // DOState 0 marks an unused slot. 1 becomes 0 (stop) and 2 becomes 1 (start).
                    // Of the four slots, the first match wins.
                    if (wt.DOState[i] != 0 && min == (wt.DOTime[i] % 60))
                    {
                        return wt.DOState[i] - 1;
                    }
                }
            }
            else if (wt.WorkMode == 2 || wt.WorkMode == 3)
            {
                // WorkMode 3 is weekly. Week[0] is Monday through Week[6] Sunday, and an unchecked
                // day means no change.
                if (wt.WorkMode == 3)
                {
                    switch (ndt.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            if (!wt.Week[0])
                                return 2;
                            break;
                        case DayOfWeek.Tuesday:
                            if (!wt.Week[1])
                                return 2;
                            break;
                        case DayOfWeek.Wednesday:
                            if (!wt.Week[2])
                                return 2;
                            break;
                        case DayOfWeek.Thursday:
                            if (!wt.Week[3])
                                return 2;
                            break;
                        case DayOfWeek.Friday:
                            if (!wt.Week[4])
                                return 2;
                            break;
                        case DayOfWeek.Saturday:
                            if (!wt.Week[5])
                                return 2;
                            break;
                        case DayOfWeek.Sunday:
                            if (!wt.Week[6])
                                return 2;
                            break;
                    }
                }
                // Minutes since midnight, so 07:30 gives 450. A command matches only during that
                // exact minute, so polls must fall inside it.
                int time = ndt.Minute + ndt.Hour * 60;
                for (int i = 0; i < 4; i++)
                {
                    if (wt.DOState[i] != 0 && time == wt.DOTime[i])
                    {
                        return wt.DOState[i] - 1;
                    }
                }
            }

            // Other work modes, and minutes with no matching slot, mean no change.
            return 2;
        }

        /// <summary>
        /// DO处理定时
        /// </summary>
        public int DODealTiming()
        {
            // While offline, schedules are skipped and the device is only read.
            if (Isonline == false)//读取在线状态
            {
                return ReadDIDOState();
            }
            //处理定时器
            if (model.IsTiming != 0)
            {
                // Takes the smallest result over all schedules, so stop (0) beats start (1), which
                // beats no change (2). One schedule saying start and another saying stop yields
                // stop.
                int cmd = 2;
                int cmd2 = 2;
                foreach (sys_EquipTimingModel wt in WorkTimes)
                {
                    cmd2 = DealTiming(wt);//读取状态 0:stop 1:start 2:nochange
                    if (cmd2 < cmd) cmd = cmd2;
                }
                if (cmd == 1)//启动
                {
                    // Writes only when the last read state differs, so repeated matches in the
                    // same minute don't resend.
                    if (Isonoff == false)
                    {
                        WriteDOState(true);
                    }
                }
                else if (cmd == 0)//关闭
                {
                    if (Isonoff == true)
                    {
                        WriteDOState(false);
                    }
                }
            }
            //读取周期
            long prevperiod = (long)((PrevAskTime.TimeOfDay.TotalSeconds) / CParam.CDOTime);
            long now = (long)(System.DateTime.Now.TimeOfDay.TotalSeconds);
            if (now >= (prevperiod * CParam.CDOTime) && now < ((prevperiod + 1) * CParam.CDOTime))
            {
                return 0;//没有更新
            }
            // Updated before reading, so a failed read also waits a full period before the next
            // try.
            PrevAskTime = DateTime.Now;
            return ReadDIDOState();
            
        }

        /// <summary>
        /// 处理DI
        /// </summary>
        public int DIDealTiming()
        {
            // Same period gate as in DODealTiming, using CDITime.
            long prevperiod = (long)((PrevAskTime.TimeOfDay.TotalSeconds) / CParam.CDITime);
            long now = (long)(System.DateTime.Now.TimeOfDay.TotalSeconds);
            if (now >= (prevperiod * CParam.CDITime) && now < ((prevperiod + 1) * CParam.CDITime))
            {
                return 0;//没有更新
            }
            PrevAskTime = DateTime.Now;
            return ReadDIDOState();
        }

        /// <summary>
        /// 线性化输出值
        /// </summary>
        public double Linevalue(double sourvalue)
        {
            // Linear scaling va·x + vb. For example, va 0.1, vb -40 and raw 650 give 25.
            double calvalue = sourvalue * model.va + model.vb;
            return calvalue;
        }

        /// <summary>
        /// 读取惠更斯数据
        /// </summary>
        public int ReadHuygens55()
        {
            // A non-negative return is the reading itself. -1 is kept for GPRS and unknown link
            // modes.
            int ret = -1;
            if (model.LinkMode == 0)//串口
            {
                if (!SysRun.DicSerial.ContainsKey(model.Serial))
                {
                    SysRun.DicSerial[model.Serial] = new CSerial(model.Serial);
                    SysRun.DicSerial[model.Serial].Init();
                }
                ret = SysRun.DicSerial[model.Serial].ReadHuygens55((byte)model.Addr);
            }
            else if (model.LinkMode == 1)//TCP
            {
                string key = model.Ip + "_" + model.Ipport.ToString();
                if (!SysRun.DicTCPClient.ContainsKey(key))
                {
                    SysRun.DicTCPClient[key] = new CTCPClient(model.Ip, model.Ipport);
                    SysRun.DicTCPClient[key].Init();
                }
                ret = SysRun.DicTCPClient[key].ReadHuygens55((byte)model.Addr);
            }
            else if (model.LinkMode == 2)//GPRS
            {
            }
            int r = 0;
            if (ret >= 0)
            {
                if (Isonline == false)
                {
                    r=1;
                }
                else
                {
                    if (Isonoff == true)
                    {
                        r=1;
                    }
                }
                Isonline = true;
                LastLinkTime = DateTime.Now;
                // Any change in the value is reported, compared exactly.
                if (nowdata.AIAO != ret)
                {
                    r= 1;
                }
                // Stored raw, without Linevalue scaling.
                nowdata.AIAO = ret;
                nowdata.Equipid = id;
                nowdata.CreateDate = System.DateTime.Now;
                Updatedata(nowdata);
                CSysDebug.LogInfo("读取设备【 " + model.Name +" 】：" + ret.ToString());
            }
            else
            {
                CSysDebug.LogWarn("读取设备【 " + model.Name + " 】信息失败");
                if (Isonline == true)
                {
                    // Analog devices use the CAITime period for the offline timeout.
                    if (LastLinkTime.AddSeconds(5 * CParam.CAITime + 5) < DateTime.Now)
                    {
                        Isonline = false;
                    }
                    if (Isonline == false)
                    {
                        r=1;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// 惠更斯循环
        /// </summary>
        public int Huygens55Timing()
        {
            // Period gate as in DIDealTiming, but with the analog period CAITime.
            long prevperiod = (long)((PrevAskTime.TimeOfDay.TotalSeconds) / CParam.CAITime);
            long now = (long)(System.DateTime.Now.TimeOfDay.TotalSeconds);
            if (now >= (prevperiod * CParam.CAITime) && now < ((prevperiod + 1) * CParam.CAITime))
            {
                return 0;//没有更新
            }
            PrevAskTime = DateTime.Now;
            return ReadHuygens55();
        }

        public int ReadHuygensModbus()
        {
            // null means the read failed. It also stays null for GPRS and unknown link modes.
            byte[] adata = null;

            if (model.LinkMode == 0)//串口
            {
                if (!SysRun.DicSerial.ContainsKey(model.Serial))
                {
                    SysRun.DicSerial[model.Serial] = new CSerial(model.Serial);
                    SysRun.DicSerial[model.Serial].Init();
                }
                adata = SysRun.DicSerial[model.Serial].ReadHuygensModbus((byte)model.Addr, (ushort)model.Io);
            }
            else if (model.LinkMode == 1)//TCP
            {
                string key = model.Ip + "_" + model.Ipport.ToString();
                if (!SysRun.DicTCPClient.ContainsKey(key))
                {
                    SysRun.DicTCPClient[key] = new CTCPClient(model.Ip, model.Ipport);
                    SysRun.DicTCPClient[key].Init();
                }
                adata = SysRun.DicTCPClient[key].ReadHuygensModbus((byte)model.Addr, (ushort)model.Io);
            }
            else if (model.LinkMode == 2)//GPRS
            {
            }

            int r = 0;
            if (adata != null)
            {
                if (Isonline == false)
                {
                    r=1;
                }
                Isonline = true;
                LastLinkTime = DateTime.Now;
                // Joins two bytes big-endian into a signed 16-bit value. 0x01,0x2C gives 300, and
                // 0xFF,0xFE gives -2. At least two bytes are read.
                short value = adata[0];
                value = (short)(value << 8);
                value += adata[1];

                // The raw register value is scaled with the model's va and vb before storing.
                double calvalue = Linevalue(value);

                // Exact comparison of the scaled double, so any difference counts as a change.
                if (nowdata.AIAO != calvalue)
                {
                    r=1;
                }
                nowdata.AIAO = calvalue;
                nowdata.Equipid = id;
                nowdata.CreateDate = System.DateTime.Now;
                Updatedata(nowdata);
                CSysDebug.LogInfo("读取设备【 " + model.Name +" 】：" + calvalue.ToString());
            }
            else
            {
                CSysDebug.LogWarn("读取设备【 " + model.Name + " 】信息失败");
                if (Isonline == true)
                {
                    if (LastLinkTime.AddSeconds(5 * CParam.CAITime + 5) < DateTime.Now)
                    {
                        Isonline = false;
                    }
                    if (Isonline == false)
                    {
                        r=1;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// 惠更斯循环
        /// </summary>
        public int HuygensModbusTiming()
        {
            // Same CAITime period gate as Huygens55Timing.
            long prevperiod = (long)((PrevAskTime.TimeOfDay.TotalSeconds) / CParam.CAITime);
            long now = (long)(System.DateTime.Now.TimeOfDay.TotalSeconds);
            if (now >= (prevperiod * CParam.CAITime) && now < ((prevperiod + 1) * CParam.CAITime))
            {
                return 0;//没有更新
            }
            PrevAskTime = DateTime.Now;
            return ReadHuygensModbus();
        }

        /// <summary>
        /// 处理定时器
        /// </summary>
        public int DealTiming()
        {
            // Dispatches by IOMode. Modes 4 and 5 reuse the DI routine, and any other mode returns
            // 0 without polling.
            if (model.IOMode == 0)//DO设备 
            {
                return DODealTiming();
            }
            if (model.IOMode == 1)//DI设备 
            {
                return DIDealTiming();
            }
            if (model.IOMode == 2)//惠更斯设备
            {
                return   Huygens55Timing();
            }
            if (model.IOMode == 3)//惠更斯协议Modbus
            {
                return HuygensModbusTiming();
            }
            // 泰森输入
            if (model.IOMode == 4)
            {
                return DIDealTiming();
            }
            //泰森输出

            if (model.IOMode == 5)
            {
                return DIDealTiming();
            }
            return 0;
        }
    }
}
