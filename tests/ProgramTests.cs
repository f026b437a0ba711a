/*
 * Runs the built program end to end and checks its zip, its netstat parsing and its version
 * comparison. The first test fills every source the collectors read: netstat and netsh scripts, a
 * hosts file, WMI instances, an Uninstall key and two event logs. It then expects tables.xml to
 * list the tables in a fixed order, next to one trace log.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ServVulnCheck.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void programZipsEveryCollectorsTablesWithTheTraceLogAndRemovesItsFolder()
        {
            using (TestMachine machine = new TestMachine())
            {
                DateTime t = new DateTime(2018, 3, 5, 11, 0, 0, DateTimeKind.Local);
                // The first TCP line has an owner line '[svchost.exe]', so the Netstat table gets
                // a row.
                machine.program("netstat", "\r\nActive Connections\r\n\r\n  TCP    0.0.0.0:135            0.0.0.0:0              LISTENING\r\n [svchost.exe]\r\n");
                machine.program("netsh", "\r\nDomain Profile Settings:\r\n---------\r\nState                                 ON\r\nOk.\r\n");
                machine.file("System32/drivers/etc/hosts", "10.0.0.5 intranet\r\n");
                machine.cimv2("<Win32_UserAccount Name='alice' Domain='%COMPUTERNAME%' SID='S-1-5-21-7-1001' Disabled='False' Lockout='False' />" +
                    "<Win32_Group Name='Administrators' Domain='%COMPUTERNAME%' SID='S-1-5-32-544' />" +
                    "<Win32_Group Name='Remote Desktop Users' Domain='%COMPUTERNAME%' SID='S-1-5-32-555' />" +
                    "<Win32_GroupUser GroupComponent='Administrators' PartComponent='alice' /><Win32_Share Name='C$' Path='C:\\' />" +
                    "<Win32_QuickFixEngineering HotFixID='KB4012212' Description='Security Update' InstalledBy='admin' InstalledOn='3/14/2017' />");
                // Closed, so that Mono writes it out for the program's own process.
                using (Microsoft.Win32.RegistryKey app = machine.key(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\7-Zip"))
                {
                    app.SetValue("DisplayName", "7-Zip 16.04 (x64)");
                }
                machine.log("Application", machine.evt("MsiInstaller", 1034, t,
                    "<EventData><Data>Reader</Data><Data>1.0</Data><Data>1033</Data><Data>0</Data><Data>Vendor Ltd.</Data></EventData>"));
                machine.log("Security", machine.logon(4624, t, "alice", "%COMPUTERNAME%", 10, "198.51.100.7"));

                using (ZipArchive zip = machine.runProgram())
                {
                    // The order checked here is the order the tables appear in tables.xml.
                    Assert.Equal(new[] { "SystemInfo", "Interfaces", "Users", "Groups", "LocalgroupAdmins", "SharedFolders", "Netstat", "WinUpdates",
                            "Patches", "Hosts", "InstalledApps", "AppsEvents", "Firewall", "UserLoginStatistics", "SuccessfulRemoteLogins", "security_logs" },
                        TestMachine.tables(zip).Tables.Cast<DataTable>().Select(table => table.TableName));
                    // Single throws unless the zip holds exactly one entry besides tables.xml.
                    ZipArchiveEntry log = zip.Entries.Single(e => e.Name != "tables.xml");
                    // The log name holds the run's date and time to the second.
                    Assert.Matches(@"^log_\d{4}_\d\d_\d\d_\d\d-\d\d-\d\d\.ii$", log.Name);
                    // alice's one logon gives one 462x record, and no 261 log was written.
                    Assert.Contains("462x LOGS: 1  THEIR 261 LOGS: 0", new StreamReader(log.Open()).ReadToEnd());
                }
                // Checks that the program's output folder is gone once the zip is written.
                Assert.False(Directory.Exists(@"\ServVulnCheck_out"));
            }
        }

        [Fact]
        public void netstatTableHoldsTcpAndUdpEntriesWithTheirOwners()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Owner lines after an entry are joined with a space, for example 'RpcSs
                // [svchost.exe]'. 'Can not obtain ownership information' gives an empty owner. The
                // header lines give no rows.
                machine.program("netstat", "\r\nActive Connections\r\n\r\n  Proto  Local Address          Foreign Address        State\r\n" +
                    "  TCP    0.0.0.0:135            0.0.0.0:0              LISTENING\r\n  RpcSs\r\n [svchost.exe]\r\n" +
                    "  TCP    10.0.0.4:445           10.0.0.9:50210         ESTABLISHED\r\n Can not obtain ownership information\r\n" +
                    "  TCP    [::]:135               [::]:0                 LISTENING\r\n  RpcSs\r\n [svchost.exe]\r\n" +
                    "  UDP    0.0.0.0:123            *:*\r\n  W32Time\r\n [svchost.exe]\r\n");

                DataSet result = new Netstat(new ConcreteResultObject()).getResultDataSet();

                // Ports split at the last colon, so '[::]:135' keeps the brackets in the address.
                // The UDP entry has no state, and '*:*' becomes '*' and '*'.
                Assert.Equal(new[] { "TCP|0.0.0.0|135|0.0.0.0|0|LISTENING|RpcSs [svchost.exe]", "TCP|10.0.0.4|445|10.0.0.9|50210|ESTABLISHED|",
                        "TCP|[::]|135|[::]|0|LISTENING|RpcSs [svchost.exe]", "UDP|0.0.0.0|123|*|*||W32Time [svchost.exe]" },
                    TestMachine.rows(result.Tables["Netstat"]));
            }
        }

        [Theory]
        [InlineData("2.0.0", true)]
        [InlineData("0.4.0", false)]
        [InlineData("1.4.0", true)]
        [InlineData("1.2.9", false)]
        [InlineData("1.3.1", true)]
        [InlineData("0.9.9", false)]
        [InlineData("1.3.0", false)]
        public void aPublishedVersionIsNewerOnlyByItsFirstDifferingPart(string published, bool old)
        {
            // Parts are compared left to right and the first differing part decides. With 1.3.0
            // running, 1.2.9 and 0.9.9 are not newer, but 1.3.1 and 2.0.0 are; an equal version is
            // not.
            Assert.Equal(old, new VersionChecker("1.3.0").isOld("1.3.0", published));
        }
    }
}
