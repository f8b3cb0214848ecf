/*
 * Talks to one Modbus device over TCP with the same request methods as the serial wrapper. Init
 * loads the static interval and timeout from Config\JY_TCPClient.xml and starts a background
 * thread that, every 50 ms, reconnects if needed and moves any pending bytes into rcvbuf. The
 * request methods build a frame with CModbus or CHuygens55 and send it through port_Send, which
 * spaces sends by CTCPInterval and reconnects first. They then read the reply with ReadRcvData,
 * from the stream or from rcvbuf when the listener took it first, and check it, and some of
 * them resend a fixed number of times.
 */
using JYModbus;
using JYMethord;
using JYProtocol;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

using TracerX;//打印日志

namespace JYCommon
{
    /// <summary>
    /// TCP访问相关
    /// </summary>
    public class CTCPClient
    {
        private static readonly Logger Log = Logger.GetLogger("CTCPClient");
        /// <summary>
        /// Open and Close never leave this null, because they replace it with a new unconnected
        /// client; the listener thread reconnects whenever it is not connected.
        /// </summary>
        private TcpClient tcpclient = new TcpClient();

        /// <summary>
        /// Both streams are taken from the same client in Open; nsSnd writes requests, and nsRcv is
        /// read by both the listener thread and ReadRcvData.
        /// </summary>
        private NetworkStream nsSnd;

        private NetworkStream nsRcv;

        /// <summary>
        /// Filled by the listener thread; port_Send clears it and ReadRcvData takes a reply the
        /// listener read first. rcvLock keeps the two readers of nsRcv apart.
        /// </summary>
        private byte[] rcvbuf = null;
        private readonly object rcvLock = new object();

        /// <summary>
        /// In milliseconds; it becomes the stream ReadTimeout in the request methods, so each
        /// attempt can wait this long for a reply.
        /// </summary>
        public static int CTCPTimeout = 3000;    //TCP超时
        /// <summary>
        /// Minimum milliseconds between sends, applied in port_Send.
        /// </summary>
        public static int CTCPInterval = 500;		//TCP操作周期

        /// <summary>
        /// Time of the last send, used by port_Send to space requests.
        /// </summary>
        DateTime prevSendTime = System.DateTime.Now;

        private String tcp_ip = "127.0.0.1";
        private int tcp_port = 60000;

        /// <summary>
        /// Listener started by InitEvent; it is marked as a background thread so it does not keep
        /// the process alive.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public CTCPClient(String ip, int port)
        {
            tcp_ip = ip;
            tcp_port = port;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            try
            {
                // getInfo is static, so its values apply to every instance; the listener thread
                // then opens the connection itself.
                getInfo();
                InitEvent();
            }
            catch (Exception ex)
            {
                Log.Error(tcp_ip+"Init Error" + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~CTCPClient()
        {
            Close();
            if (thread != null)
            {
                // The listener loop never exits on its own, so it is aborted here.
                thread.Abort();
            }
            thread = null;
            rcvbuf = null;
        }

        /// <summary>
        /// Starts a new listener thread on each call; Init calls it once.
        /// </summary>
        public void InitEvent()
        {
            thread = new Thread(theTCPClientServer);
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// 从服务端侦听数据线程；
        /// </summary>
        private void TcpReadInfo()
        {
            try
            {
                // Returns without reading unless the client is connected and data is already
                // waiting, so the Read below does not block the 50 ms loop.
                if (tcpclient == null)
                {
                    return;
                }
                if (nsRcv == null)
                {
                    return;
                }
                if (!tcpclient.Connected)
                {
                    return;
                }
                lock (rcvLock)
                {
                    if (tcpclient.Available <= 0)
                    {
                        return;
                    }
                    Byte[] bytes = new Byte[2048];
                    // Reads up to 2048 bytes; the first chunk starts rcvbuf and later chunks are
                    // appended with their counts. Any exception is swallowed so the loop keeps
                    // running.
                    int count = nsRcv.Read(bytes, 0, 2048);
                    if (count > 0)
                    {
                        if (rcvbuf == null)
                        {
                            rcvbuf = JYMethord.CMethord.byteadd(bytes, count);
                        }
                        else
                        {
                            rcvbuf = JYMethord.CMethord.byteadd(rcvbuf, rcvbuf.Length, bytes, count);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 侦听线程；
        /// </summary>
        private void theTCPClientServer()
        {
            // Runs for the life of the thread: reconnects when the client is missing or
            // disconnected, waits 50 ms, then drains pending bytes; errors are logged and the loop
            // continues.
            while (true)
            {
                try
                {
                    if (tcpclient == null)
                    {
                        Open();
                    }
                    else if (!tcpclient.Connected)
                    {
                        //如果连接已经断开，重新连接；
                        Open();
                    }
                    System.Threading.Thread.Sleep(50);
                    TcpReadInfo();
                }
                catch (Exception ex)
                {
                    Log.Error(tcp_ip+"theTCPClientServer Error" + ex.Message + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Connects synchronously to tcp_ip:tcp_port, first dropping any live connection so each
        /// call yields a fresh one. Returns true on every path, including a failed connect, so
        /// callers cannot tell success from the result.
        /// </summary>
        public Boolean Open()
        {
            try
            {
                if (tcpclient == null)
                {
                    tcpclient = new System.Net.Sockets.TcpClient();    
                }
                if (tcpclient.Connected)
                {
                    tcpclient.Close();
                    tcpclient = new System.Net.Sockets.TcpClient();
                }
                // Connect blocks until the connection is made or an exception is thrown; an
                // exception goes to the catch and to Close.
                this.tcpclient.Connect(this.tcp_ip, this.tcp_port); 
                //假定建立tcp链接是很快的；
                if (tcpclient.Connected)
                {
                    // Streams are fetched only on success, so they stay null until the first
                    // successful connect.
                    nsSnd = this.tcpclient.GetStream();
                    nsRcv = this.tcpclient.GetStream();
                }
                else
                {
                    tcpclient.Close();
                    tcpclient = new System.Net.Sockets.TcpClient();
                }

            }
            catch (Exception ex)
            {
                Close();
                Log.Error(tcp_ip+"Open Error" + ex.Message + ex.StackTrace);
            }
            return true;
        }
        /// <summary>
        /// Closes the current client and installs a new unconnected one, so the listener thread
        /// reconnects on its next pass instead of staying closed.
        /// </summary>
        public void Close()
        {
            try
            {
                if (tcpclient != null)
                {
                    tcpclient.Close();
                }
                tcpclient = new System.Net.Sockets.TcpClient();
            }
            catch (Exception ex)
            {
                Log.Error(tcp_ip+"Close Error" + ex.Message + ex.StackTrace);
            }
        }

        public Boolean port_Send(byte[] info)
        {
            // With the default 500 ms interval and a send 200 ms ago, the caller sleeps about 300
            // ms; this delay applies to every attempt of every retry loop.
            TimeSpan wait = prevSendTime.AddMilliseconds(CTCPInterval) - System.DateTime.Now;
            if (wait > TimeSpan.Zero)
            {
                System.Threading.Thread.Sleep(wait);
            }
            // Stamped before the connection checks, so even a send that fails counts for the
            // spacing.
            prevSendTime = DateTime.Now;
            lock (rcvLock)
            {
                rcvbuf = null;
            }

            if (tcpclient == null)
            {
                return false;
            }
            if (!tcpclient.Connected)
            {
                // Reconnects before writing. If no connection was ever made, nsSnd is still null,
                // so the write throws and false is returned.
                Open();
            }
            try
            {
                nsSnd.Write(info, 0, info.Length);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 发送数据，发送字符；
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public Boolean port_Send(String info)
        {
            // Converts the string with the system's default ANSI code page, then sends it as
            // bytes.
            byte[] act = System.Text.Encoding.Default.GetBytes(info);
            return port_Send(act);
        }
        /// <summary>
        /// 设置-TCP连接-参数
        /// </summary>
        public static void getInfo()
        {
            using (CallEnder ender = Log.InfoCall("加载TCP参数"))
            {
                try
                {
                    string fileName = AppDomain.CurrentDomain.BaseDirectory + "Config\\JY_TCPClient.xml";
                    // A missing file keeps the defaults. Only a root named TCPClient is read, and
                    // a missing or non-numeric attribute is logged while keeping values already
                    // set.
                    if (!System.IO.File.Exists(fileName))
                    {
                        return;
                    }

                    XmlDocument m_doc = new XmlDocument();
                    m_doc.Load(fileName);
                    XmlNode m_node = m_doc.DocumentElement;

                    if (m_node.Name.Trim().Equals("TCPClient"))
                    {
                        // These attribute names match those setInfo writes.
                        CTCPInterval = Convert.ToInt32(m_node.Attributes["CTCPInterval"].Value);
                        CTCPTimeout = Convert.ToInt32(m_node.Attributes["CTCPTimeout"].Value);
                    }
                        Log.Info("【命令间隔ms】" + CTCPInterval + "【超时时间ms】" + CTCPTimeout);
                }
                catch (Exception ex)
                {
                    Log.Error("JY_TCPClient.xml" + ex.Message);
                }
            }
        }
        /// <summary>
        /// 保存消息
        /// </summary>
        public static void setInfo()
        {
            try
            {
                // Overwrites the file with a GBK declaration and a TCPClient root holding the two
                // attributes getInfo reads.
                string fileName = AppDomain.CurrentDomain.BaseDirectory + "Config\\JY_TCPClient.xml";
                XmlDocument m_doc = new XmlDocument();

                //创建类型声明节点  
                XmlNode node = m_doc.CreateXmlDeclaration("1.0", "GBK", null);
                m_doc.AppendChild(node);

                XmlElement m_root_Element = m_doc.CreateElement("", "TCPClient", "");

                m_root_Element.SetAttribute("CTCPInterval", CTCPInterval.ToString());
                m_root_Element.SetAttribute("CTCPTimeout", CTCPTimeout.ToString());

                m_doc.AppendChild(m_root_Element);
                m_doc.Save(fileName);
                m_doc = null;
            }
            catch (Exception ex)
            {
                Log.Error("JY_TCPClient.xml" + ex.Message);
            }
        }

        /// <summary>
        /// 读取数据；
        /// </summary>
        /// <param name="ovtime"></param>
        /// <returns></returns>
        public byte[] ReadRcvData(int ovtime)
        {
            // Returns null without waiting when there is no live connection.
            if (tcpclient == null)
            {
                return null;
            }
            if (nsRcv == null)
            {
                return null;
            }
            if (!tcpclient.Connected)
            {
                return null;
            }
            // ovtime becomes the stream's read timeout in milliseconds; on a timeout Read throws,
            // the message goes to CSysDebug.Debug, and null is returned.
            lock (rcvLock)
            {
                // A reply the listener thread already read since the send is taken from rcvbuf.
                if (rcvbuf != null)
                {
                    byte[] got = rcvbuf;
                    rcvbuf = null;
                    return got;
                }
                nsRcv.ReadTimeout = ovtime;
                byte[] readBuffer = new byte[256];  //256字节足够了；
                try
                {
                    // Only one Read is made, so the result holds what the stream returned in that
                    // call, at most 256 bytes.
                    int count = nsRcv.Read(readBuffer, 0, 256);  //接收返回的报文
                    // Zero bytes means the peer closed the connection.
                    if (count <= 0)
                    {
                        return null;
                    }
                    return JYMethord.CMethord.byteadd(readBuffer, count);
                }
                catch (Exception ex)
                {
                    CSysDebug.Debug(ex.Message);
                }
            }
            return null;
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
            // Two sends at most; a negative ACK result means failure and the last value is
            // returned. With the defaults, each attempt can take up to 500 ms of spacing plus 3000
            // ms of reply wait.
            byte[] ask = JYModbus.CModbus.ReadCoil(addr, regstart);
            int rst = -100;
            int rycnt = 0;
            while (rst < 0)
            {
                rycnt++;
                if (rycnt > 2)
                {
                    return rst;
                }
                port_Send(ask);
                // Waits CTCPTimeout ms, 3000 by default, with no extra margin, unlike the other
                // reads.
                rst = JYModbus.CModbus.ReadCoilACK(addr, ReadRcvData(CTCPTimeout));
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
            // Up to three sends, with a reply budget of CTCPTimeout + 50 ms.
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
                rst = JYModbus.CModbus.ReadDIACK(addr, ReadRcvData(CTCPTimeout + 50));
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
            // Up to three sends; the budget adds 2 ms per register, so regnum 10 with the default
            // timeout gives 3000 + 50 + 20 = 3070 ms.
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
                rst = JYModbus.CModbus.ReadHoldingACK(addr, regstart, regnum, ReadRcvData(CTCPTimeout + 50+regnum*2));
            }
            return rst;
        }
        /// <summary>
        /// One send and one read with no retry; returns ReadInputRegACK's result for that single
        /// reply.
        /// </summary>
        public byte[] ReadInputReg(byte addr, ushort regstart, ushort regnum)
        {
            byte[] ask = JYModbus.CModbus.ReadInputReg(addr, regstart, regnum);
            port_Send(ask);
            return JYModbus.CModbus.ReadInputRegACK(addr, regstart, regnum, ReadRcvData(CTCPTimeout + 50));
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
            // Resends up to three times until WriteCoilACK returns exactly 0.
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
                rst = JYModbus.CModbus.WriteCoilACK(addr, regstart, onoff, ReadRcvData(CTCPTimeout + 50));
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
            // Single attempt: returns 0 on a zero ACK, and otherwise the fixed code 2 on the next
            // pass; the budget is CTCPTimeout plus 2 ms per register.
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
                rst = JYModbus.CModbus.WriteHoldingACK(addr, regstart, regnum, ReadRcvData(CTCPTimeout + regnum * 2));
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
            // As WriteHoldingReg, with the caller's timdly added to the reply budget.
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
                rst = JYModbus.CModbus.WriteHoldingACK(addr, regstart, regnum, ReadRcvData(timdly + CTCPTimeout + regnum * 2));
            }
            return rst;
        }



#endregion 工况输出
#region 惠更斯添加
        /// <summary>
        /// Up to three sends of the level-sensor request; rcvbuf is cleared each time, the reply is
        /// read by ReadRcvData, and -1 is returned when all results are negative.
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
                rst = CHuygens55.ReadValueACK(addr, ReadRcvData(CTCPTimeout + 50));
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
            // Reads the single input register io through ReadInputReg, so there is no retry.
            return ReadInputReg(addr, io, 1);
        }
#endregion 惠更斯添加

        /// <summary>
        /// Register blocks of ten per pump counted from index 0: pump 0 uses 4 to switch on and 9
        /// to switch off, and pump 1 uses 14 and 19. Two registers are written from act, and the
        /// result is 0 or 2 as in WriteHoldingReg.
        /// </summary>
        public int WriteBumpOnoff(byte addr,  int bumpindex, bool onoff)
        {
            ushort regstart;
            ushort regnum = 2;
            byte[] act = new byte[4];
            if (onoff)
            {
                regstart = (ushort)(bumpindex * 10 + 4);
            }
            else
            {
                regstart = (ushort)(bumpindex * 10 + 9);
            }
            act[0] = 0; act[1] = 4; act[2] = 0; act[3] = 30; //默认顶针持续时间0.3秒，可修改；
            return WriteHoldingReg(addr, regstart, regnum, act);
        }

 

    }
}
