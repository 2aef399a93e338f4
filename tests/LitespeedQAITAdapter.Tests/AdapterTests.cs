using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using QAITBase;
using QAITHost;
using Xunit;

namespace LitespeedQAITAdapter.Tests
{
    // The tests share the registry and SLS.log: one class, so xunit runs them one at a time.
    public class AdapterTests
    {
        private const String KeyName = @"Software\Imceda\SQLLiteSpeed";
        /// <summary>
        /// BaseDirectory is trimmed of trailing separators and given exactly one, so "C:\t\" and
        /// "C:\t" both become "C:\t\" and folder + "SLS.log" is always a path inside it.
        /// </summary>
        private readonly String folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        private readonly LitespeedQAITAdapterClass adapter = new LitespeedQAITAdapterClass();

        public AdapterTests()
        {
            // Litespeed is installed: the SLS stand-in beside the tests, with no log yet.
            this.Install(this.folder);
            // Started then reads only the line written during this test; File.Delete does nothing
            // when the log is absent.
            File.Delete(this.folder + "SLS.log");
        }

        [Fact]
        public void DescribeListsTheThreeFeaturesUnderTheAdaptersGuid()
        {
            XmlDocument describe = new XmlDocument();
            describe.LoadXml(this.adapter.Describe());
            // If no program matches all three conditions, program is null and the next line throws
            // rather than failing an assertion.
            XmlElement program = (XmlElement)describe.SelectSingleNode("/adapter/platform[@name='MSS']/program[@name='SQLLitespeed'][@version='4.7']");
            Assert.Equal("LaunchApplication", program.GetAttribute("defaultFeature"));
            // Only features carrying this guid are selected, and their names join in document
            // order, so the assertion fixes both the shared guid and the order.
            XmlNodeList features = program.SelectNodes("feature[@guid='7d13b6f8-e134-4a21-b445-e8141d71104f']/@name");
            Assert.Equal("LaunchApplication BackupDatabase RestoreDatabase", String.Join(" ", features.Cast<XmlNode>().Select(f => f.Value)));
        }

        // Without a valid boulder file, backup and restore only start SLS.
        [Theory]
        [InlineData("LaunchApplication")]
        [InlineData("BackupDatabase")]
        public void ExecuteStartsSlsWithNoArguments(String feature)
        {
            Assert.Equal(ExecuteResult.Success, this.Execute("MSS", feature, null));
            // String.Join of no arguments gives "", so SLS logs a bare newline, which Started
            // trims away.
            Assert.Equal("", this.Started());
        }

        [Fact]
        public void BackupDatabaseStartsSlsWithTheSqlLoginOfTheBoulderFile()
        {
            Assert.Equal(ExecuteResult.Success, this.Execute("MSS", "BackupDatabase", this.folder + "backup.boulder.xml"));
            // Username and Password appear here for a SQL login and are absent in the
            // Windows-authentication case below.
            Assert.Equal("CONNECTSTRING={Feature=Backup;WindowsAuth=False;Server=db1;DatabaseName=Sales;Username=sa;Password=secret;}", this.Started());
        }

        // The platform is matched whatever its case, and a profile of another kind is passed over.
        [Fact]
        public void RestoreDatabaseStartsSlsWithWindowsAuthentication()
        {
            String boulderfile = Path.GetTempFileName();
            // The Oracle profile comes first, so the adapter must pass over it to reach the SQL
            // Server one; the databasename context supplies DatabaseName=Sales.
            File.WriteAllText(boulderfile, "<boulder><OracleConnectionProfile/><SQLServerConnectionProfile Server=\"db2\" Windows_authentication=\"true\"/><context name=\"databasename\">Sales</context></boulder>");
            Assert.Equal(ExecuteResult.Success, this.Execute("mss", "RestoreDatabase", boulderfile));
            Assert.Equal("CONNECTSTRING={Feature=Restore;WindowsAuth=True;Server=db2;DatabaseName=Sales;}", this.Started());
        }

        [Fact]
        public void EnterLicenseAcceptsSayingHowLitespeedIsLicensed()
        {
            Licensing licence;
            Assert.Equal(EnterLicenseResult.Accepted, this.adapter.EnterLicense("SQLLitespeed", "MSS", "any key", "", out licence));
            Assert.Equal("Litespeed is licensed on a per server basis", licence.HowLicensed);
        }

        [Theory]
        [InlineData("ORA", "LaunchApplication")]
        [InlineData("MSS", "ExportDatabase")]
        public void ExecuteRefusesAnotherPlatformOrAnUnknownFeature(String platform, String feature)
        {
            // The boulder file is null, so BoulderFileValid is false because File.Exists(null)
            // returns false.
            Assert.Equal(ExecuteResult.Failed, this.Execute(platform, feature, null));
        }

        // Not installed: no registry key, or an InstallPath that holds no SLS.exe.
        [Fact]
        public void WithoutLitespeedDescribeIsEmptyAndExecuteFails()
        {
            // The constructor has just created the key, so DeleteSubKeyTree finds it; the next
            // test's constructor creates it again.
            Registry.LocalMachine.DeleteSubKeyTree(KeyName);
            Assert.Equal(String.Empty, this.adapter.Describe());
            Assert.Equal(ExecuteResult.Failed, this.Execute("MSS", "LaunchApplication", null));
            this.Install(Path.GetTempPath());
            Assert.Equal(String.Empty, this.adapter.Describe());
            Assert.Equal(ExecuteResult.Failed, this.Execute("MSS", "LaunchApplication", null));
        }

        /// <summary>
        /// CreateSubKey opens the key when it already exists, so repeated calls just overwrite
        /// InstallPath.
        /// </summary>
        private void Install(String installPath)
        {
            Registry.LocalMachine.CreateSubKey(KeyName).SetValue("InstallPath", installPath);
        }

        private ExecuteResult Execute(String platform, String feature, String boulderfile)
        {
            // LaunchParams gets all three arguments, so Boulderfile returns the third one even
            // when it is null.
            return this.adapter.Execute(new LaunchParams(platform, feature, boulderfile));
        }

        // The line that SLS logged, waited for a bounded time since the adapter does not wait for SLS.
        private String Started()
        {
            String log = this.folder + "SLS.log";
            // Polls every 100 ms, at most 300 times (about 30 s), until the log ends with "\n",
            // which matches both "\r\n" and "\n" endings and shows the whole line is written.
            for (int i = 0; i < 300 && !(File.Exists(log) && File.ReadAllText(log).EndsWith("\n")); i++)
            {
                Thread.Sleep(100);
            }
            // If the log never appeared, ReadAllText throws and the test fails; TrimEnd drops the
            // newline.
            return File.ReadAllText(log).TrimEnd();
        }
    }
}
