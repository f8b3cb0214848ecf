/*
 * Checks that CParam, CSerial, CTCPClient and CSystemParam write their static values to XML files
 * in the Config folder and read them back. It also checks that a missing file leaves the current
 * values, and that a database that fails to open, or a system file that cannot be read, falls back
 * to the Mdb default connection.
 */
using System.IO;
using JYDAL;
using JYDbUtility;
using JYMethord;
using NUnit.Framework;

namespace JYCommon.Tests
{
    /// <summary>
    /// Runs last: it rewrites the settings files and restores the test settings afterwards.
    /// </summary>
    [TestFixture, Order(9)]
    public class SettingsTests
    {
        private static string ConfigFile(string name)
        {
            return Path.Combine(TestContext.CurrentContext.TestDirectory, "Config", name);
        }

        [TearDown]
        public void Restore()
        {
            // Runs after every test, so the deleted JY_Param.xml, the emptied system file and the
            // switched connection never reach later tests.
            TestEnv.WriteFastSettings();
            TestEnv.UseTestDb();
        }

        [Test]
        public void EachSettingsFileSavesAndLoadsBack()
        {
            CParam.CDITime = 7;
            CParam.CDOTime = 8;
            CParam.CAITime = 9;
            CParam.setInfo();
            CSerial.CBaudRate = 19200;
            CSerial.CParity = "Even";
            CSerial.setInfo();
            CTCPClient.CTCPInterval = 30;
            CTCPClient.setInfo();
            // Clearing the values first makes the asserts below prove what getInfo read rather
            // than what was still in memory.
            CParam.CDITime = CParam.CDOTime = CParam.CAITime = 0;
            CSerial.CBaudRate = 0;
            CSerial.CParity = null;
            CTCPClient.CTCPInterval = 0;

            CParam.getInfo();
            CSerial.getInfo();
            CTCPClient.getInfo();
            Assert.That(new[] { CParam.CDITime, CParam.CDOTime, CParam.CAITime }, Is.EqualTo(new[] { 7, 8, 9 }));
            Assert.That(CSerial.CBaudRate, Is.EqualTo(19200));
            Assert.That(CSerial.CParity, Is.EqualTo("Even"));
            Assert.That(CTCPClient.CTCPInterval, Is.EqualTo(30));

            string connStr = CSystemParam.DbConnStr;
            CSystemParam.setInfo();
            // The saved file does not hold the connection string as plain text, yet getInfo
            // restores the same string and provider.
            Assert.That(File.ReadAllText(ConfigFile("JY_SystemParam.xml")), Does.Not.Contain("Data Source"));
            CSystemParam.DbProvider = -1;
            CSystemParam.DbConnStr = null;
            CSystemParam.getInfo();
            Assert.That(CSystemParam.DbConnStr, Is.EqualTo(connStr));
            Assert.That(CSystemParam.DbProvider, Is.EqualTo((int)DbProviderType.Mdb));
        }

        [Test]
        public void AMissingFileLeavesTheValues()
        {
            File.Delete(ConfigFile("JY_Param.xml"));
            CParam.CDITime = 5;
            CParam.getInfo();
            Assert.That(CParam.CDITime, Is.EqualTo(5));
        }

        [Test]
        public void ADatabaseThatFailsToOpenFallsBackToTheMdbDefault()
        {
            CSystemParam.DbProvider = (int)DbProviderType.Access;
            // With FailIfMissing, a folder that does not exist makes the open fail, so DefaultSet
            // switches DBHelp to the Mdb default.
            CSystemParam.DbConnStr = "Data Source=" + Path.Combine(Path.GetTempPath(), "missing", "none.db") + ";FailIfMissing=True";
            CSystemParam.DefaultSet();
            Assert.That(DBHelp.ProviderType, Is.EqualTo(DbProviderType.Mdb));
            Assert.That(DBHelp.ConnStr, Is.EqualTo(DbProviderInfo.dbDefaultConnStr[(int)DbProviderType.Mdb]));

            // A settings file it cannot read falls back the same way.
            TestEnv.UseTestDb();
            CSystemParam.DbProvider = (int)DbProviderType.Sql;
            // This root element holds no settings, so getInfo cannot read the file, and the Sql
            // provider set just before is not kept.
            File.WriteAllText(ConfigFile("JY_SystemParam.xml"), "<SystemParam />");
            CSystemParam.getInfo();
            Assert.That(DBHelp.ProviderType, Is.EqualTo(DbProviderType.Mdb));
            Assert.That(DBHelp.ConnStr, Is.EqualTo(DbProviderInfo.dbDefaultConnStr[(int)DbProviderType.Mdb]));
        }
    }
}
