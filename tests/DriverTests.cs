/*
 * Drives the running program through SysRun and Program.Command against the simulated slaves from
 * TestEnv. The test waits for the driver thread to react rather than calling device code itself.
 * The tests run in order and share the static device tables: the first loads devices 1 to 4 for
 * user 1, and the later tests read and switch those devices.
 */
using System;
using JYBLL;
using JYModel;
using NUnit.Framework;

namespace JYCommon.Tests
{
    /// <summary>
    /// The program as it runs: SysRun's driver thread started by InitEvent polls the devices of the
    /// logged-in user on the device stand-in and executes typed commands.
    /// </summary>
    [TestFixture, Order(2)]
    public class DriverTests
    {
        /// <summary>
        /// Returns the coils and registers the device at this address exposes; the driver reads and
        /// writes the same values over TCP.
        /// </summary>
        private static DeviceSim.Slave Slave(byte addr)
        {
            return TestEnv.Devices.Slaves[addr];
        }

        [Test, Order(1)]
        public void InitLoadsNothingForAnUnknownUserThenTheUsersGroupsAndDevices()
        {
            LoginUser.UserID = 999;
            SysRun.InitEvent();
            // A rise of frushlist[0] to 2 is taken as the end of the first load, with a longer
            // limit for thread start-up. An unknown user then ends up with no devices.
            Assert.That(TestEnv.WaitFor(() => SysRun.frushlist[0] >= 2, 20000));
            Assert.That(SysRun.DicEquipInfo, Is.Empty);

            LoginUser.UserID = 1;
            // Init reloads for user 1, and frushlist[0] reaching 3 marks that second load.
            Assert.That(Program.Command("Init"));
            Assert.That(TestEnv.WaitFor(() => SysRun.frushlist[0] >= 3));
            Assert.That(SysRun.DicEquipGroupInfo.Keys, Is.EquivalentTo(new[] { 1 }));
            Assert.That(SysRun.DicEquipInfo.Keys, Is.EquivalentTo(new[] { 1, 2, 3, 4 }));
        }

        [Test, Order(2)]
        public void DiPollingFollowsTheInputAndStoresTheSample()
        {
            EquipInfo di = SysRun.DicEquipInfo[2];
            Slave(2).Coils[0] = true;
            Assert.That(TestEnv.WaitFor(() => di.Isonline && di.Isonoff && di.nowdata.DIDO));
            // The sample read back through DataCalc also has DIDO set, so the stored data is
            // checked as well as nowdata.
            Assert.That(TestEnv.WaitFor(() =>
                Convert.ToBoolean(new sys_EquipDataManager().DataCalc("", 2).Tables[6].Rows[0]["DIDO"])));
            Assert.That(di.ReadStateImage(), Is.EqualTo("on"));

            Slave(2).Coils[0] = false;
            Assert.That(TestEnv.WaitFor(() => !di.Isonoff && !di.nowdata.DIDO));
        }

        [Test, Order(3)]
        public void Huygens55ReadingIsStoredRaw()
        {
            Slave(3).Level = 1234;
            Assert.That(TestEnv.WaitFor(() => SysRun.DicEquipInfo[3].nowdata.AIAO == 1234));
        }

        [Test, Order(4)]
        public void HuygensModbusReadingIsSignedAndScaled()
        {
            // va 0.1, vb -40 in the sample data
            Slave(4).Input[0] = unchecked((ushort)-20);
            // Read as a signed 16-bit value the register is -20, and -20 × 0.1 - 40 = -42; read
            // unsigned, 65516 would give 6511.6. The tolerance absorbs floating-point error.
            Assert.That(TestEnv.WaitFor(() => Math.Abs(SysRun.DicEquipInfo[4].nowdata.AIAO - -42) < 1e-9));
        }

        [Test, Order(5)]
        public void CommandsReachTheRightCoilsAndRegisters()
        {
            EquipInfo pump = SysRun.DicEquipInfo[1];
            Assert.That(Program.Command("OPEN 1"));
            Assert.That(TestEnv.WaitFor(() => Slave(1).Coils[1] && pump.Isonoff));
            Program.Command("CLOSE 1");
            Assert.That(TestEnv.WaitFor(() => !Slave(1).Coils[1] && !pump.Isonoff));
            Program.Command("DIR 1");
            Assert.That(TestEnv.WaitFor(() => Slave(1).Coils[1]));

            Program.Command("GOPEN 1");
            // Group 1 switches on coil 0 of slaves 2 to 4, while the pump uses coil 1.
            Assert.That(TestEnv.WaitFor(() => Slave(2).Coils[0] && Slave(3).Coils[0] && Slave(4).Coils[0]));
            Program.Command("TCLOSE 1 TeamA");
            // Closing team TeamA turns the pump off but leaves the other three devices on.
            Assert.That(TestEnv.WaitFor(() => !Slave(1).Coils[1]));
            Assert.That(Slave(2).Coils[0] && Slave(3).Coils[0] && Slave(4).Coils[0]);

            // The pump's Io is 1, so its registers start at 5.
            Program.Command("OPENONE 1 20");
            // OPENONE writes 2 and its argument at offsets 3 and 4 from the base; CLOSEONE writes
            // 4 to the same pair, and OPRMORE writes its three values from the base.
            Assert.That(TestEnv.WaitFor(() => Slave(1).Holding[8] == 2 && Slave(1).Holding[9] == 20));
            Program.Command("CLOSEONE 1 30");
            Assert.That(TestEnv.WaitFor(() => Slave(1).Holding[8] == 4 && Slave(1).Holding[9] == 30));
            Program.Command("OPRMORE 1 2 5 6");
            Assert.That(TestEnv.WaitFor(() => Slave(1).Holding[5] == 2 && Slave(1).Holding[6] == 5 && Slave(1).Holding[7] == 6));
        }
    }
}
