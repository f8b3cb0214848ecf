/*
 * Prepares, once for the fixtures in this namespace, a device server on a free loopback port and a
 * temporary copy of the program's database. It also gives tests helpers to reconnect that
 * database, write short polling settings and wait on a condition.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceSim;
using JYDAL;
using JYDbUtility;
using JYMethord;
using NUnit.Framework;

namespace JYCommon.Tests
{
    /// <summary>
    /// Every test runs against a throw-away copy of the shipped database and the device stand-in
    /// on 127.0.0.1, with short polling periods written through the program's own settings.
    /// </summary>
    [SetUpFixture]
    public class TestEnv
    {
        public static DeviceServer Devices;
        public static int Port;
        public static string DbFile;

        [OneTimeSetUp]
        public void Start()
        {
            // Binding port 0 lets the system choose a free port; the listener is then stopped so
            // the device server can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Devices = new DeviceServer(Port) { Log = TextWriter.Null };
            // Slaves 1 to 4 serve the devices DriverTests drives, and slave 9 serves the scheduled
            // device in ScheduleTests.
            foreach (byte addr in new byte[] { 1, 2, 3, 4, 9 })
            {
                Devices.Slaves[addr] = new Slave();
            }
            Devices.Start();

            DbFile = Path.Combine(Path.GetTempPath(), "jy-test-" + Guid.NewGuid() + ".db");
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "Data", "JY.db"), DbFile);
            UseTestDb();
            // Points every stored device at this port and clears all schedules, so only rows the
            // tests add are run.
            DBHelp.Execute("UPDATE sys_Equip SET Ipport=@p0", Port);
            DBHelp.Execute("DELETE FROM sys_EquipTiming");
            WriteFastSettings();
        }

        [OneTimeTearDown]
        public void Stop()
        {
            File.Delete(DbFile);
        }

        public static void UseTestDb()
        {
            CSystemParam.DbProvider = (int)DbProviderType.Mdb;
            // FailIfMissing keeps the connection from creating an empty database if the copy is
            // gone.
            CSystemParam.DbConnStr = "Data Source=" + DbFile + ";FailIfMissing=True";
            CSystemParam.DefaultSet();
        }

        public static void WriteFastSettings()
        {
            CParam.CDITime = 1;
            CParam.CDOTime = 1;
            CParam.CAITime = 1;
            CParam.setInfo();
            CTCPClient.CTCPInterval = 10;
            CTCPClient.CTCPTimeout = 500;
            CTCPClient.setInfo();
        }

        /// <summary>
        /// Checks the condition every 50 ms and returns false, without throwing, once more than ms
        /// milliseconds have passed, so callers wrap it in Assert.That.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int ms = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
