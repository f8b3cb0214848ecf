/*
 * Wraps one serial port for Modbus-style request and reply exchanges with field devices. The port
 * settings are static, so getInfo loads them from Config\JY_SerialPort.xml for every instance and
 * setInfo writes them back; Init loads them and then opens the port. Received bytes arrive on the
 * SerialPort event thread in comm_DataReceived, which appends them to rcvbuf, and ReadRcvData
 * polls and drains rcvbuf after each send. The request methods build a frame with CModbus or
 * CHuygens55 and send it through port_Send, which spaces sends by CSerialInterval and reopens a
 * closed port. They then check the reply, and some of them resend a fixed number of times.
 */
using JYModbus;
using JYMethord;
using JYProtocol;
using System;
using System.IO.Ports;
using System.IO;
using System.Xml;


using TracerX;//打印日志

namespace JYCommon
{
    /// <summary>
    /// 串口访问相关
    /// </summary>
    public class CSerial
    {
        private static readonly Logger Log = Logger.GetLogger("CSerial");
        /// <summary>
        /// Replaced by a fresh, unopened SerialPort when an open fails, and set to null by Close,
        /// after which port_Send returns false.
        /// </summary>
        private SerialPort comm = new SerialPort();
        /// <summary>
        /// Set while comm_DataReceived is draining the port; Open and Close poll it through
        /// rqlisting so the port is not closed in the middle of a read.
        /// </summary>
        private Boolean comListening = false;	    //是否没有执行完invoke相关操作
        /// <summary>
        /// Starts true, so no data is stored until an Open succeeds; while it is true,
        /// comm_DataReceived returns at once.
        /// </summary>
        private Boolean comClosing = true;		//是否正在关闭串口，执行Application.DoEvents，并阻止再次invoke
        /// <summary>
        /// Bytes received but not yet taken by ReadRcvData; it is appended to on the event thread
        /// and drained and cleared by the request methods.
        /// </summary>
        private byte[] rcvbuf = null;
        private readonly object rcvLock = new object();
        /// <summary>
        /// Per instance, unlike the settings below, so several ports can share one configuration;
        /// setInfo does not save it.
        /// </summary>
        public string CPortName = "COM1";
        /// <summary>
        /// These static settings apply to every CSerial and are overwritten by getInfo; among the
        /// open methods only Open() uses CBaudRate.
        /// </summary>
        public static int CBaudRate = 9600;		//波特率
        public static int CDataBits = 8;		//数据位
        public static string CStopBits = "1";		//停止位
        public static string CParity = "None";		//校验
        /// <summary>
        /// In milliseconds: the port read and write timeouts, and also the polling step of
        /// ReadRcvData, which divides by it.
        /// </summary>
        public static int CSerialTimeout = 5;	    //串口超时
        /// <summary>
        /// Minimum milliseconds between a send and the previous send or received chunk, enforced in
        /// port_Send.
        /// </summary>
        public static int CSerialInterval = 5;	    //串口操作周期

        /// <summary>
        /// Time of the last send or received chunk; both port_Send overloads and comm_DataReceived
        /// update it, so the spacing counts from either.
        /// </summary>
        DateTime prevSendTime = System.DateTime.Now;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="comname"></param>
        public CSerial(String comname)
        {
            this.CPortName = comname;
        }
        /// <summary>
        /// 初始化参数和串口状态
        /// </summary>
        public void Init()
        {
            try
            {
                // Settings are loaded first because Open reads the static values. The bool result
                // of Open is not checked; after a failed open, port_Send tries Open again before
                // each write.
                getInfo();
                Open();
            }
            catch (Exception ex)
            {
                Log.Error("串口连接失败：" + ex.Message);
                return;
            }
        }
        /// <summary>
        /// 析构函数
        /// </summary>
        ~CSerial()
        {
            // Releases the port when the object is collected; Close catches its own errors.
            Close();
        }

        /// <summary>
        /// 等待，注意不能用，会造成界面卡；
        /// </summary>
        /// <param name="timeout"></param>
        private void rqlisting(int timeout) {
            // Counts down once per Sleep(1) call, so the wait ends when comListening clears or
            // after timeout sleeps, whichever comes first.
            while (comListening && timeout > 0)
            {
                System.Threading.Thread.Sleep(1); timeout--;
            }

        }
        /// <summary>
        /// 带波特率打开串口
        /// 用户信息中有串口功能，并用XML保存数据
        /// </summary>
        /// <returns></returns>
        public Boolean Open(int baudrate)
        {
            try
            {
                //#3298：串口通信,如果已经打开了，先关闭；
                if (comm.IsOpen)
                {
                    // Marking the port as closing first makes comm_DataReceived ignore new data,
                    // and rqlisting then waits for a read already in progress before Close.
                    comClosing = true;
                    rqlisting(1000);
                    comm.Close();
                 }
                this.comm.NewLine = "\r\n";
                this.comm.RtsEnable = true;
                this.comm.ReadTimeout = CSerialTimeout;
                this.comm.WriteTimeout = CSerialTimeout;
                this.comm.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);
                this.comm.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);

                comm.PortName = CPortName;
                // Unlike Open(), the baud rate comes from the argument and CBaudRate is left
                // unchanged, so a later Open() goes back to the configured rate.
                comm.BaudRate = baudrate;
                comm.DataBits = CDataBits;
                // Only "1", "2" and "1.5" are mapped; any other text leaves StopBits as the port
                // already had it.
                switch (CStopBits)
                {
                    case "1":
                        comm.StopBits = StopBits.One;
                        break;
                    case "2":
                        comm.StopBits = StopBits.Two;
                        break;
                    case "1.5":
                        comm.StopBits = StopBits.OnePointFive;
                        break;
                    default:
                        break;
                }
                comm.ReadBufferSize = 4096;

                // Names must match exactly, including case; an unknown name leaves the existing
                // Parity.
                switch (CParity)
                {
                    case "Even":
                        comm.Parity = Parity.Even;
                        break;
                    case "Mark":
                        comm.Parity = Parity.Mark;
                        break;
                    case "None":
                        comm.Parity = Parity.None;
                        break;
                    case "Odd":
                        comm.Parity = Parity.Odd;
                        break;
                    case "Space":
                        comm.Parity = Parity.Space;
                        break;
                    default:
                        break;
                }
                rqlisting(1000);
                comm.Open();
                // Cleared only after the open succeeds, so data events are stored from here on.
                comClosing = false;
            }
            catch (Exception ex)
            {
                Log.Error("串口打开失败：" + ex.Message);
                //初始化comm
                comm = new SerialPort();
                comClosing = true;
                this.comm.NewLine = "\r\n";
                this.comm.RtsEnable = false;
                this.comm.ReadTimeout = CSerialTimeout;
                this.comm.WriteTimeout = CSerialTimeout;
                this.comm.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 串口打开；用户信息中有串口功能，并用XML保存数据
        /// </summary>
        /// <returns></returns>
        public Boolean Open()
        {
            // Same steps as Open(int), but the baud rate is taken from CBaudRate; returns false
            // and resets comm when opening throws.
            try
            {
                //#3298：串口通信,如果已经打开了，先关闭；
                if (comm.IsOpen)
                {
                    comClosing = true;
                    rqlisting(1000);
                    comm.Close();
                }
                this.comm.NewLine = "\r\n";
                this.comm.RtsEnable = true;
                this.comm.ReadTimeout = CSerialTimeout;
                this.comm.WriteTimeout = CSerialTimeout;
                this.comm.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);
                this.comm.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);

                comm.PortName = CPortName;
                comm.BaudRate = CBaudRate;
                comm.DataBits = CDataBits;
                switch (CStopBits)
                {
                    case "1":
                        comm.StopBits = StopBits.One;
                        break;
                    case "2":
                        comm.StopBits = StopBits.Two;
                        break;
                    case "1.5":
                        comm.StopBits = StopBits.OnePointFive;
                        break;
                    default:
                        break;
                }
                comm.ReadBufferSize = 4096;

                switch (CParity)
                {
                    case "Even":
                        comm.Parity = Parity.Even;
                        break;
                    case "Mark":
                        comm.Parity = Parity.Mark;
                        break;
                    case "None":
                        comm.Parity = Parity.None;
                        break;
                    case "Odd":
                        comm.Parity = Parity.Odd;
                        break;
                    case "Space":
                        comm.Parity = Parity.Space;
                        break;
                    default:
                        break;
                }
                rqlisting(1000);
                comm.Open();
                comClosing = false;
            }
            catch (Exception ex)
            {
                Log.Error("串口打开失败：" + ex.Message);
                //初始化comm
                comm = new SerialPort();
                comClosing = true;
                this.comm.NewLine = "\r\n";
                this.comm.RtsEnable = false;
                this.comm.ReadTimeout = CSerialTimeout;
                this.comm.WriteTimeout = CSerialTimeout;
                this.comm.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 串口关闭；
        /// </summary>
        public void Close()
        {
            // Disposes the port and sets comm to null and rcvbuf to empty; afterwards port_Send
            // returns false at once instead of reopening.
            try
            {
                if (comm != null)
                {
                    comClosing = true;
                    rqlisting(1000);
                    if (comm.IsOpen)
                    {
                        comm.Close();
                    }
                    comm.Dispose();
                }
                comm = null;
                rcvbuf = null;
            }
            catch (Exception ex)
            {
                Log.Error("串口关闭失败：" + ex.Message);
            }
        }

        /// <summary>
        /// comm_DataReceived事件侦听；将读到的数据存储到local
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (comClosing) return;				//如果正在关闭，忽略操作
            prevSendTime = DateTime.Now;   //添加串口监听
            try
            {
                // Keeps reading until BytesToRead is zero, so bytes that arrive during the read
                // are taken in the same event; each chunk is appended to rcvbuf.
                while (comm.BytesToRead > 0)
                {
                    comListening = true;
                    int n = comm.BytesToRead;
                    byte[] buf = new byte[n];
                    comm.Read(buf, 0, n);
                    lock (rcvLock)
                    {
                        rcvbuf = JYModbus.CMethord.byteadd(rcvbuf, buf);
                    }
                }//end of while
            }
            finally
            {
                // Cleared in finally, so an exception from Read cannot leave Open waiting the full
                // rqlisting time.
                comListening = false;
            }
        }

        /// <summary>
        /// 串口数据发送函数；
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Boolean port_Send(byte[] data)
        {
            // With CSerialInterval 5 and the last send or received chunk 2 ms ago, the thread
            // sleeps about 3 ms before writing.
            TimeSpan wait = prevSendTime.AddMilliseconds(CSerialInterval) - System.DateTime.Now;
            if (wait > TimeSpan.Zero)
            {
                System.Threading.Thread.Sleep(wait);
            }
            prevSendTime = DateTime.Now;
            // A null port means Close was called, so nothing is sent.
            if (comm == null)
            {
                return false;
            }
            if (!comm.IsOpen)
            {
                // Reopens a closed port, such as one closed after a failed write below. The result
                // is not checked, so a failed reopen shows up as a write error and false.
                Open();
            }
            try
            {
                comm.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Log.Error("串口发送数据失败：" + ex.Message);
                // Closing the port after a write error makes the next send reopen it.
                comm.Close();
                return false;
            }
            return true;
        }

        // #2518：20190517，增加字符串可发送功能；
        /// <summary>
        /// 串口数据发送函数；
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Boolean port_Send(String data)
        {
            // Same spacing, reopen and error handling as the byte version; the string is written
            // with the SerialPort's Encoding and no NewLine is appended.
            TimeSpan wait = prevSendTime.AddMilliseconds(CSerialInterval) - System.DateTime.Now;
            if (wait > TimeSpan.Zero)
            {
                System.Threading.Thread.Sleep(wait);
            }
            prevSendTime = DateTime.Now;
            if (comm == null)
            {
                return false;
            }
            if (!comm.IsOpen)
            {
                Open();
            }
            try
            {
                comm.Write(data);
            }
            catch (Exception ex)
            {
                Log.Error("串口发送数据失败：" + ex.Message);
                comm.Close();
                return false;
            }
            return true;
        }
        /// <summary>
        /// 串口通信参数信息来源：JY_SerialPort.xml
        /// </summary>
        public static void getInfo()
        {
            using (CallEnder ender = Log.InfoCall("加载串口参数"))
            {
                try
                {
                    string fileName = AppDomain.CurrentDomain.BaseDirectory + "Config\\JY_SerialPort.xml";
                    // A missing file keeps the current values. Only a root element named Serial is
                    // read, and each attribute must be present, and numeric where converted;
                    // otherwise the exception is logged and values assigned before it stay in
                    // effect.
                    if (!File.Exists(fileName))
                    {
                        return;
                    }

                    XmlDocument m_doc = new XmlDocument();
                    m_doc.Load(fileName);
                    XmlNode m_node = m_doc.DocumentElement;
                    if (m_node.Name.Trim().Equals("Serial"))
                    {
                        // These attribute names match those written by setInfo, so a file saved
                        // there loads back unchanged.
                        CBaudRate = Convert.ToInt32(m_node.Attributes["BaudRate"].Value);
                        CDataBits = Convert.ToInt32(m_node.Attributes["DataBits"].Value);
                        CStopBits = m_node.Attributes["StopBits"].Value;
                        CParity = m_node.Attributes["Parity"].Value;
                        CSerialInterval = Convert.ToInt32(m_node.Attributes["CSerialInterval"].Value);
                        CSerialTimeout = Convert.ToInt32(m_node.Attributes["CSerialTimeout"].Value);
                    }
                    Log.Info("参数配置：" + CBaudRate + "," + CParity + "," + CDataBits + "," + CStopBits);
                    Log.Info("【命令间隔ms】" + CSerialInterval + "【串口超时ms】" + CSerialTimeout);
                }
                catch (Exception ex)
                {
                    Log.Error("读取失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Rewrites Config\JY_SerialPort.xml from the current static values, with a GBK declaration
        /// and a Serial root holding six attributes; the port name is not saved, and any error is
        /// only logged.
        /// </summary>
        public static void setInfo()
        {
            try
            {
                string fileName = AppDomain.CurrentDomain.BaseDirectory + "Config\\JY_SerialPort.xml";
                XmlDocument m_doc = new XmlDocument();

                //创建类型声明节点  
                XmlNode node = m_doc.CreateXmlDeclaration("1.0", "GBK", null);
                m_doc.AppendChild(node);

                XmlElement m_root_Element = m_doc.CreateElement("", "Serial", "");

                m_root_Element.SetAttribute("BaudRate", CBaudRate.ToString());
                m_root_Element.SetAttribute("DataBits", CDataBits.ToString());
                m_root_Element.SetAttribute("StopBits", CStopBits);
                m_root_Element.SetAttribute("Parity", CParity);
                m_root_Element.SetAttribute("CSerialInterval", CSerialInterval.ToString());
                m_root_Element.SetAttribute("CSerialTimeout", CSerialTimeout.ToString());

                m_doc.AppendChild(m_root_Element);
                m_doc.Save(fileName);
                m_doc = null;
            }
            catch (Exception ex)
            {
                Log.Error("JY_SerialPort.xml  保存数据文件失败：" + ex.Message);
            }
        }
        /// <summary>
        /// 获取计算机当前串口通道
        /// </summary>
        /// <returns></returns>

        public static String[] GetPortNames()
        {
            String[] SerialPortCOMs;
            SerialPortCOMs = SerialPort.GetPortNames();
            // Array.Sort compares the names as text, so ["COM3", "COM10", "COM2"] becomes
            // ["COM10", "COM2", "COM3"].
            Array.Sort(SerialPortCOMs);//排序，对串口名字
            return SerialPortCOMs;
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="ovtime"></param>
        /// <returns></returns>
        public byte[] ReadRcvData(int ovtime)
        {
            // Collects one reply by polling rcvbuf every CSerialTimeout ms rather than reading the
            // port; returns null if nothing came.
            byte[] DataBuffer = null;
            int retrytimes = 0;
            // Converts the millisecond budget into a poll count: with CSerialTimeout 5 and ovtime
            // 35, 1 + 35 / 5 = 8 polls of 5 ms.
            ovtime = 1 + ovtime / CSerialTimeout;
            // Clears leftover bytes from earlier exchanges so they are not taken as part of this
            // reply.
            rcvbuf = null;
            // The loop also runs while retrytimes is below 3, and retrytimes resets whenever data
            // arrives, so a reply still streaming in keeps the loop going past the budget. With no
            // data, the 8 polls end with retrytimes at 8 and null is returned.
            while (ovtime-- > 0 || retrytimes < 3)
            {
                //过一直读方式，应该关掉串口事件；
                System.Threading.Thread.Sleep(CSerialTimeout);
                // Counts polls since the last new data.
                retrytimes++;
                lock (rcvLock)
                {
                    if (rcvbuf != null)
                    {
                        // New bytes reset the idle count and are appended to the reply being built.
                        retrytimes = 0;
                        DataBuffer = JYModbus.CMethord.byteadd(DataBuffer, rcvbuf);
                        rcvbuf = null;
                    }
                }
                // Inside the loop, returns once data has arrived and four polls in a row found
                // nothing new, which is taken as the end of the frame.
                if (retrytimes > 3 && DataBuffer != null)
                {
                    return DataBuffer;
                }
            }
            return DataBuffer;
        }
        #region 工况输入

        /// <summary>
        /// 功能代码 01 H/02 H 读数字量输入
        /// 0x00：为开关指定值0，各说明如下：
        /// bit0 MC控制电源合闸 MC Control Power Supplyswitch on  0：断开；  1：闭合
        /// bit1 XF辅助电源合闸 XF Auxiliary Power Supplyswitch on  0：断开；  1：闭合
        /// bit2 SP1合闸 SP1 switch on-116KV    0：断开；  1：闭合
        /// bit3 SP2合闸 SP2 switch on-330KV    0：断开；  1：闭合
        /// bit4 保留 R
        /// bit5 空调运行  A/C running      0：断开；  1：闭合
        /// bit6 压机电气机构故障 Compressor operation     0：断开；  1：闭合
        /// bit7 空调控制电源合闸 A/C switch on    0：断开；  1：闭合
        /// 0x01：为开关指定值0，气体报警，待研究功能
        /// bit0 气体报警指示 SF6 releasing sluice     0：断开；  1：闭合
        /// bit1 补气阀闭锁 SF6 gas supplement lock    0：断开；  1：闭合
        /// bit2 LCD屏面板电源 LCD panel switch on    0：断开；  1：闭合
        /// bit3 故障指示断开 Fault indication shut     0：断开；  1：闭合
        /// bit4 T1瓦斯指示 Buchholz relay       0：断开；  1：闭合
        /// bit5 T1油面指示 oil level      0：断开；  1：闭合    <<0x01对应PCS装置： W.SINK_MODBUS_CPCS::SPI0_0X01]>>
        /// bit6 SF6气压指示 SF6 pressure indication      0：断开；  1：闭合
        /// bit7 保留 R
        /// 0x02 耳柄（提醒）油面指示 Carshank abnormal oil level R.I  0：断开；  1：闭合
        /// 0x03  免维护阀开闭 Non-Maintenance valves En switch  0：断开；  1：闭合
        /// 0x04    机构箱门1 Structure cabinet doors      0：断开；  1：闭合
        /// 0x05    机构箱门2 Structure cabinet doors      0：断开；  1：闭合
        /// 0x06-0x07 返回固定值0
        /// 功能代码为02H时，
        /// 0x00:为开关指定值0
        /// bit0 电机过流超时 Electric machine Overflow time out   0：断开；  1：闭合
        /// bit1:保留
        /// bit 2:工控机电源合闸 Engineering Computer switch on   0：断开；  1：闭合
        /// bit3 保留 R
        /// bit4 微机溢流 Microcomputer overflow   0：断开；  1：闭合
        /// bit5 空调安装架前紧固件 A/C install Fastening   0：断开；  1：闭合
        /// bit6 空调安装架下紧固件 A/C install Fastening   0：断开；  1：闭合
        /// bit7 过压保护 Over-voltage protect   0：断开；  1：闭合
        /// 0x01返回固定值0
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="regstart"></param>
        /// <returns></returns>
        public int ReadCoilOnoff(byte addr, ushort regstart)
        {
            // Sends the read request up to three times. A negative result from ReadCoilACK counts
            // as failure and the last negative value is returned; otherwise the first non-negative
            // value is returned.
            byte[] ask = JYModbus.CModbus.ReadCoil(addr, regstart);
            int rst = -100;
            int rycnt = 0;
            while (rst < 0)
            {
                rycnt++;
                if (rycnt > 3)
                {
                    return rst;
                }
                port_Send(ask);
                // The reply budget is 30 ms plus CSerialTimeout; with the default 5 ms that is 35
                // ms, or 8 polls in ReadRcvData.
                rst = JYModbus.CModbus.ReadCoilACK(addr, ReadRcvData(30 + CSerialTimeout));
            }
            return rst;
        }
        /// <summary>
        /// 功能代码 01 H/02 H 读离散量输入
        /// 0x0000：水位满 Water is full  0：断开；  1：闭合
        /// 0x0001：水位不足Insufficient water level 0：断开；  1：闭合
        /// 0x0002：微机降水跳闸 0：断开；1：闭合
        ///0x0003- 0x0007：保留
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="regstart"></param>
        /// <returns></returns>
        public int ReadDIOnoff(byte addr, ushort regstart)
        {
            // Same retry rule as ReadCoilOnoff: up to three sends, and negative ACK results mean
            // failure.
            byte[] ask = JYModbus.CModbus.ReadDI(addr, regstart);
            int rst = -100;
            int rycnt = 0;
            while (rst < 0)
            {
                rycnt++;
                if (rycnt > 3)
                {
                    return rst;
                }
                port_Send(ask);
                rst = JYModbus.CModbus.ReadDIACK(addr, ReadRcvData(30 + CSerialTimeout));
            }
            return rst;
        }



        /// <summary>
        /// 读保持寄存器
        /// </summary>
        /// <param name="addr">地址</param>
        /// <param name="regstart">寄存器首地址</param>
        /// <param name="regnum">寄存器个数</param>
        /// <returns></returns>
        public byte[] ReadHoldingReg(byte addr, ushort regstart, ushort regnum)
        {
            // Returns the registers parsed by ReadHoldingACK, or null after three sends with no
            // valid reply.
            byte[] ask = JYModbus.CModbus.ReadHolding(addr, regstart, regnum);
            byte[] rst = null;
            int rycnt = 0;
            while (rst == null)
            {
                rycnt++;
                if (rycnt > 3)
                {
                    return null;
                }
                port_Send(ask);
                // The budget grows by 4 ms per register: for regnum 10 and CSerialTimeout 5, 30 +
                // 5 + 40 = 75 ms, which ReadRcvData turns into 16 polls.
                rst = JYModbus.CModbus.ReadHoldingACK(addr, regstart, regnum, ReadRcvData(30 + CSerialTimeout + regnum * 2 * 2));
            }
            return rst;
        }

        /// <summary>
        /// Unlike ReadHoldingReg, tries only twice and clears rcvbuf before each send, so a late
        /// reply to the previous attempt is dropped.
        /// </summary>
        public byte[] ReadInputReg(byte addr, ushort regstart, ushort regnum)
        {
            byte[] ask = JYModbus.CModbus.ReadInputReg(addr, regstart, regnum);
            byte[] rst = null;
            int rycnt = 0;
            while (rst == null)
            {
                rcvbuf = null;
                rycnt++;
                if (rycnt > 2)
                {
                    return null;
                }
                port_Send(ask);
                rst = JYModbus.CModbus.ReadInputRegACK(addr, regstart, regnum, ReadRcvData(30 + CSerialTimeout + regnum * 2 * 2));
            }
            return rst;
        }

        #endregion 工况输入

        #region 工况输出

        /// <summary>
        /// 功能代码05 H 写单个线圈寄存器
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="regstart"></param>
        /// <param name="onoff"></param>
        /// <returns></returns>
        public int WriteCoilOnoff(byte addr, ushort regstart, bool onoff)
        {
            // Success is only an ACK result of exactly 0; any other value triggers another send,
            // up to three, and the last value is returned.
            byte[] act = JYModbus.CModbus.WriteCoil(addr, regstart, onoff);
            int rst = -100;
            int rycnt = 0;
            while (rst != 0)
            {
                rycnt++;
                if (rycnt > 3)
                {
                    return rst;
                }
                port_Send(act);
                rst = JYModbus.CModbus.WriteCoilACK(addr, regstart, onoff, ReadRcvData(30 + CSerialTimeout));
            }
            return rst;
        }
        /// <summary>
        /// 功能代码 10H 写多个寄存器  写参数
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="regstart"></param>
        /// <param name="regnum"></param>
        /// <param name="bytesrc"></param>
        /// <returns></returns>
        public int WriteHoldingReg(byte addr, ushort regstart, ushort regnum, byte[] bytesrc)
        {
            // Makes a single attempt: a zero ACK returns 0, and any other ACK result ends the loop
            // on the next pass with the fixed code 2.
            byte[] act = JYModbus.CModbus.WriteHolding(addr, regstart, regnum, bytesrc);
            int rst = -100;
            int rycnt = 0;
            while (rst != 0)
            {
                rycnt++;
                if (rycnt > 1)
                {
                    return 2;
                }
                port_Send(act);
                rst = JYModbus.CModbus.WriteHoldingACK(addr, regstart, regnum, ReadRcvData(30 + CSerialTimeout + regnum * 2 * 2));
            }
            return rst;
        }

        /// <summary>
        /// 功能代码 10H 批量写临时用于数学学习的专用设置值；
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="regstart"></param>
        /// <param name="regnum"></param>
        /// <param name="bytesrc"></param>
        /// <returns></returns>
        public int WriteHoldingRegDly(byte addr, ushort regstart, ushort regnum, byte[] bytesrc, int timdly)
        {
            // Same single attempt as WriteHoldingReg, but the caller's timdly replaces the fixed
            // 30 ms in the reply budget.
            byte[] act = JYModbus.CModbus.WriteHolding(addr, regstart, regnum, bytesrc);
            int rst = -100;
            int rycnt = 0;
            while (rst != 0)
            {
                rycnt++;
                if (rycnt > 1)
                {
                    return 2;
                }
                port_Send(act);
                rst = JYModbus.CModbus.WriteHoldingACK(addr, regstart, regnum, ReadRcvData(timdly + CSerialTimeout + regnum * 2 * 2));
            }
            return rst;
        }
        #endregion 工况输出
        #region 惠更斯添加
        /// <summary>
        /// Level-sensor read framed by CHuygens55: up to three sends with rcvbuf cleared each time,
        /// where a negative result means failure and -1 is returned when all attempts fail.
        /// </summary>
        public int ReadHuygens55(byte addr)
        {
            byte[] ask = CHuygens55.DealSndRqValue(addr);
            int rst = -1;
            int rycnt = 0;
            while (rst < 0)
            {
                rcvbuf = null;
                rycnt++;
                if (rycnt > 3)
                {
                    return -1;
                }
                port_Send(ask);
                rst = CHuygens55.ReadValueACK(addr, ReadRcvData(CSerialTimeout + 50));
            }
            return rst;
        }
        /// <summary>
        /// 惠更斯modbus发送，可发送的IO端口如下：
        /// CHankModbus.HuygensCRC1，CHankModbus.HuygensCRC2，CHankModbus.HuygensCRC3，CHankModbus.HuygensCRC4，
        /// CHankModbus.HuygensCRC5，CHankModbus.HuygensCRC6，CHankModbus.HuygensSTART,CHankModbus.HuygensEND,
        /// CHankModbus.HuygensADJZ
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="io"></param>
        /// <returns></returns>
        public byte[] ReadHuygensModbus(byte addr, ushort io)
        {
            // Reads the one input register at address io with ReadInputReg's two attempts; returns
            // null when both fail.
            return ReadInputReg(addr, io, 1);
        }
        #endregion 惠更斯添加

        /// <summary>
        /// Each pump uses a block of ten holding registers counted from index 1: pump 1 writes at 4
        /// to switch on and at 9 to switch off, and pump 3 at 24 and 29. Index 0 gives -6, which
        /// the ushort cast wraps to 65530. Two registers are written from the four bytes in act,
        /// and the result is WriteHoldingReg's 0 or 2.
        /// </summary>
        public int WriteBumpOnoff(byte addr, int bumpindex, bool onoff)
        {
            ushort regstart;
            ushort regnum = 2;
            byte[] act = new byte[4];
            if (onoff)
            {
                regstart = (ushort)((bumpindex-1) * 10 + 4);
            }
            else
            {
                regstart = (ushort)((bumpindex-1) * 10 + 9);
            }
            act[0] = 0; act[1] = 4; act[2] = 0; act[3] = 30; //默认顶针持续时间0.3秒，可修改；
            return WriteHoldingReg(addr, regstart, regnum, act);
        }

 
    }
}
