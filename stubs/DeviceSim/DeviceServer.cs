/*
 * Stand-in for the plant's field devices: Modbus RTU slaves (RTU frames with CRC sent over a TCP
 * socket, as CTCPClient sends them) and Huygens55 level sensors, on 127.0.0.1.
 *   DeviceSim PORT ADDR[=VALUE] ...
 * Each ADDR is a slave it holds; VALUE (default 0) is where that slave's input registers and
 * Huygens55 level start. It answers FC01, FC02, FC03, FC04, FC05 and FC16 from the state it keeps
 * per slave, and the Huygens55 request (0x55 addr sum). Writes change the state; discrete inputs
 * follow the coils of the same number (a wired loop-back). A frame that is not correct, or is for
 * an address it does not hold, gets no answer. Each request and answer is printed on one line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceSim
{
    public class Slave
    {
        public bool[] Coils = new bool[64];
        public ushort[] Holding = new ushort[64];
        public ushort[] Input = new ushort[64];
        public ushort Level;
    }

    public class DeviceServer
    {
        public readonly Dictionary<byte, Slave> Slaves = new Dictionary<byte, Slave>();
        public TextWriter Log = Console.Out;
        private readonly TcpListener listener;

        public DeviceServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            var server = new DeviceServer(int.Parse(args[0]));
            foreach (string arg in args.Skip(1))
            {
                string[] kv = arg.Split('=');
                ushort value = kv.Length > 1 ? (ushort)short.Parse(kv[1]) : (ushort)0;
                var slave = new Slave { Level = value };
                for (int i = 0; i < slave.Input.Length; i++)
                {
                    slave.Input[i] = value;
                }
                server.Slaves[byte.Parse(kv[0])] = slave;
            }
            server.Start();
            Console.WriteLine("devices " + string.Join(",", server.Slaves.Keys) + " on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (NetworkStream stream = client.GetStream())
                {
                    var buf = new byte[512];
                    int n;
                    // One read is one frame, as the silent gap ends an RTU frame on a line.
                    while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                    {
                        byte[] req = buf.Take(n).ToArray();
                        byte[] ans;
                        lock (Slaves)
                        {
                            ans = Answer(req);
                        }
                        Log.WriteLine("RX " + Hex(req) + "  TX " + (ans == null ? "-" : Hex(ans)));
                        if (ans != null)
                        {
                            stream.Write(ans, 0, ans.Length);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace('-', ' ');
        }

        private static ushort Crc(byte[] data, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                {
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                }
            }
            return crc;
        }

        private static byte Sum(IEnumerable<byte> data)
        {
            return (byte)data.Sum(b => b);
        }

        private static byte[] WithCrc(List<byte> body)
        {
            ushort crc = Crc(body.ToArray(), body.Count);
            body.Add((byte)crc);
            body.Add((byte)(crc >> 8));
            return body.ToArray();
        }

        private byte[] Answer(byte[] req)
        {
            Slave slave;
            if (req.Length == 3 && req[0] == 0x55 && req[2] == Sum(req.Take(2)))
            {
                if (!Slaves.TryGetValue(req[1], out slave))
                {
                    return null;
                }
                var ans = new List<byte> { 0x55, req[1], (byte)(slave.Level >> 8), (byte)slave.Level };
                ans.Add(Sum(ans));
                return ans.ToArray();
            }
            if (req.Length < 8 || Crc(req, req.Length - 2) != (req[req.Length - 2] | req[req.Length - 1] << 8)
                || !Slaves.TryGetValue(req[0], out slave))
            {
                return null;
            }
            int start = req[2] << 8 | req[3];
            int value = req[4] << 8 | req[5];
            var reply = new List<byte> { req[0], req[1] };
            try
            {
                switch (req[1])
                {
                    case 0x01:
                    case 0x02:
                        reply.Add((byte)((value + 7) / 8));
                        for (int i = 0; i < value; i += 8)
                        {
                            byte bits = 0;
                            for (int b = 0; b < 8 && i + b < value; b++)
                            {
                                bits |= (byte)(slave.Coils[start + i + b] ? 1 << b : 0);
                            }
                            reply.Add(bits);
                        }
                        break;
                    case 0x03:
                    case 0x04:
                        ushort[] regs = req[1] == 0x03 ? slave.Holding : slave.Input;
                        reply.Add((byte)(value * 2));
                        for (int i = 0; i < value; i++)
                        {
                            reply.Add((byte)(regs[start + i] >> 8));
                            reply.Add((byte)regs[start + i]);
                        }
                        break;
                    case 0x05:
                        if (req.Length != 8 || (value != 0xFF00 && value != 0))
                        {
                            // A write value other than 0xFF00 or 0 gets no reply, where a Modbus
                            // slave answers with an exception response carrying code 3.
                            return null;
                        }
                        slave.Coils[start] = value == 0xFF00;
                        return req;
                    case 0x10:
                        if (req[6] != value * 2 || req.Length != 9 + value * 2 || start + value > slave.Holding.Length)
                        {
                            return null;
                        }
                        for (int i = 0; i < value; i++)
                        {
                            slave.Holding[start + i] = (ushort)(req[7 + i * 2] << 8 | req[8 + i * 2]);
                        }
                        reply.AddRange(req.Skip(2).Take(4));
                        break;
                    default:
                        // An unsupported function code gets no reply, where a Modbus slave answers
                        // with the function code plus 0x80 and exception code 1.
                        return null;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // A register or coil past the 64 held ones gets no reply, where a Modbus slave
                // answers with exception code 2.
                return null;
            }
            return WithCrc(reply);
        }
    }
}
