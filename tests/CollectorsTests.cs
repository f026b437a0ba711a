/*
 * Checks the account, share, update and system-info collectors against a fake machine that
 * TestMachine builds under a temporary windir. Each test writes WMI instances into cimv2.xml,
 * event logs, registry values or shell scripts named as System32 programs. It then either builds
 * one collector on a ConcreteResultObject and reads its DataSet, or runs the whole program and
 * reads tables.xml from the zip it leaves. Rows are compared through TestMachine.rows, which joins
 * each row's values with '|', so an empty cell shows as two bars side by side.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace ServVulnCheck.Tests
{
    public class CollectorsTests
    {
        /// <summary>
        /// A local time used as event creation time and in the expected values. evt writes it as
        /// UTC, so the expected strings only match if it is read back as this same local time.
        /// </summary>
        static readonly DateTime t = new DateTime(2018, 3, 1, 9, 0, 0, DateTimeKind.Local);
        /// <summary>
        /// Fixtures write the domain as '%COMPUTERNAME%', while the assertions expect this real
        /// machine name in its place.
        /// </summary>
        static readonly string host = Environment.MachineName;

        /// <summary>
        /// Builds one WMI instance whose element name is the class. extra is pasted raw inside the
        /// tag, so it must already be well-formed attributes.
        /// </summary>
        static string account(string cls, string name, string sid, string domain = "%COMPUTERNAME%", string extra = "")
        {
            return "<" + cls + " Name='" + name + "' Domain='" + domain + "' SID='" + sid + "' " + extra + " />";
        }

        /// <summary>
        /// Local users get SIDs under one shared prefix plus the rid, for example bob with 1002
        /// gives S-1-5-21-7-1002. bool.ToString writes 'True' or 'False'.
        /// </summary>
        static string user(string name, int rid, bool disabled = false, bool lockout = false)
        {
            return account("Win32_UserAccount", name, "S-1-5-21-7-" + rid, extra: "Disabled='" + disabled + "' Lockout='" + lockout + "'");
        }

        /// <summary>
        /// Names the group and the member by plain name, not by full WMI object path.
        /// </summary>
        static string member(string group, string part)
        {
            return "<Win32_GroupUser GroupComponent='" + group + "' PartComponent='" + part + "' />";
        }

        [Fact]
        public void usersGroupsAndAdminsComeFromTheAccountDatabaseWithDatesFromEventsOrProfiles()
        {
            // Expected Users rows: Administrator is a direct admin and carol an indirect one
            // through Developers, so both are admins with rdp_access. bob is disabled (active
            // false) and locked out, and reaches RDP through Remote Desktop Users. dave belongs to
            // domain CORP under another SID prefix and gets no row.
            using (TestMachine machine = new TestMachine())
            {
                // runProgram starts the whole program, whose Netstat collector reads this script's
                // output. The empty output gives it nothing to parse.
                machine.program("netstat", "");
                machine.cimv2(user("Administrator", 500) + user("alice", 1001) + user("bob", 1002, true, true) + user("carol", 1003) +
                    account("Win32_UserAccount", "dave", "S-1-5-21-8-1004", "CORP", "Disabled='False' Lockout='False'") +
                    account("Win32_Group", "Administrators", "S-1-5-32-544") + account("Win32_Group", "Remote Desktop Users", "S-1-5-32-555") +
                    account("Win32_Group", "Developers", "S-1-5-21-7-1010") +
                    member("Administrators", "Administrator") + member("Administrators", "Developers") + member("Developers", "carol") +
                    member("Remote Desktop Users", "bob"));
                // Two creation events give alice and the Developers group their dates, one hour
                // apart. Groups with no such event keep an empty date.
                machine.log("Security", machine.security(4720, t, "TargetUserName", "alice", "TargetDomainName", host),
                    machine.security(4731, t.AddHours(1), "TargetUserName", "Developers", "TargetDomainName", host));
                // The program runs with its profile in root/Users, where carol has a profile folder.
                DateTime carol_created = Directory.CreateDirectory(Path.Combine(machine.root, "Users", "carol")).CreationTime;

                DataSet result;
                // The tables are read inside the using block because the entry stream needs the
                // archive to stay open.
                using (System.IO.Compression.ZipArchive zip = machine.runProgram())
                {
                    result = TestMachine.tables(zip);
                }

                // Column order is
                // user|date_created|is_admin|active|lockout|rdp_access|date_created_uncertain.
                // Only alice has a non-empty false for uncertain; Administrator and bob leave both
                // date cells empty.
                Assert.Equal(new[] { "alice|" + TestMachine.xml(t) + "|false|true|false|false|", "Administrator||true|true|false|true|",
                        "bob||false|false|true|true|", "carol|" + TestMachine.xml(carol_created) + "|true|true|false|true|true" },
                    TestMachine.rows(result.Tables["Users"], "user", "date_created", "is_admin", "active", "lockout", "rdp_access", "date_created_uncertain"));
                Assert.Equal(new[] { "Developers|" + TestMachine.xml(t.AddHours(1)), "Administrators|", "Remote Desktop Users|" },
                    TestMachine.rows(result.Tables["Groups"], "group", "date_created"));
                // LocalgroupAdmins holds only the direct members of Administrators. carol, an
                // admin through Developers, is left out here.
                Assert.Equal(new[] { "Administrator", "Developers" }, TestMachine.rows(result.Tables["LocalgroupAdmins"]));
            }
        }

        [Fact]
        public void sharedFoldersListAllowedDeniedAndWritingTrusteesThenTheDollarShares()
        {
            using (TestMachine machine = new TestMachine())
            {
                // AceType 0 entries are expected in the allowed list. Type 1 entries are expected
                // marked '(denied)'. 'Jeder' gets an empty domain, like a well-known account.
                Func<int, int, string, string> ace = (mask, type, name) => "<Item AccessMask='" + mask + "' AceType='" + type + "'>" +
                    "<Trustee Name='" + name + "' Domain='" + (name == "Jeder" ? "" : "%COMPUTERNAME%") + "' /></Item>";
                // Everyone under a localized name: only its SID tells it.
                machine.cimv2(account("Win32_SystemAccount", "Jeder", "S-1-1-0", "") + user("alice", 1001) + user("bob", 1002) + user("carol", 1003) +
                    "<Win32_Share Name='Team&apos;s' Path='D:\\Shares\\Public' /><Win32_Share Name='ADMIN$' Path='C:\\Windows' /><Win32_Share Name='C$' Path='C:\\' />" +
                    "<Win32_LogicalShareSecuritySetting Name='Team&apos;s'><GetSecurityDescriptor><Descriptor><DACL>" +
                    ace(0x1200A9, 0, "Jeder") + ace(0x1F01FF, 0, "alice") + ace(0x1301BF, 0, "carol") + ace(0x1301BF, 1, "bob") +
                    // A deleted account's trustee comes without a name.
                    "<Item AccessMask='2032127' AceType='0'><Trustee SIDString='S-1-5-21-7-1099' /></Item>" +
                    "</DACL></Descriptor></GetSecurityDescriptor></Win32_LogicalShareSecuritySetting>");

                // Built directly on a ConcreteResultObject, this collector reads cimv2.xml
                // in-process without running the program.
                DataSet result = new SharesCollector(new ConcreteResultObject()).getResultDataSet();

                // Each trustee list item ends with ', '. Everyone appears in the fourth column but
                // not the fifth, while alice, carol and denied bob appear in both. The third
                // column is empty here, and the dollar shares have no trustees at all.
                Assert.Equal(new[] { "Team's|D:\\Shares\\Public||Everyone, " + host + "\\alice, " + host + "\\carol, " + host + "\\bob (denied), , |" +
                        host + "\\alice, " + host + "\\carol, " + host + "\\bob (denied), , ", "ADMIN$|C:\\Windows|||", "C$|C:\\|||" },
                    TestMachine.rows(result.Tables["SharedFolders"]));
            }
        }

        [Fact]
        public void winUpdatesReadEachDateFormAndPatchesTellEachBulletin()
        {
            using (TestMachine machine = new TestMachine())
            {
                // ToFileTime().ToString("x") writes the time as hexadecimal FILETIME ticks. The
                // assertion expects the same local DateTime back.
                DateTime filetime = new DateTime(2016, 3, 8, 12, 0, 0, DateTimeKind.Local);
                Func<string, string, string> hotfix = (id, on) =>
                    "<Win32_QuickFixEngineering HotFixID='" + id + "' Description='Security Update' InstalledBy='%COMPUTERNAME%\\admin' InstalledOn='" + on + "' />";
                // InstalledOn comes in M/d/yyyy, yyyyMMdd and hex forms, plus one unparsable value
                // that must leave the date cell empty.
                machine.cimv2(hotfix("KB4012212", "3/14/2017") + hotfix("KB958644", "20081023") +
                    hotfix("KB3139914", filetime.ToFileTime().ToString("x")) + hotfix("KB3000000", "someday"));

                DataSet result = new WinUpdatesSearcher(new ConcreteResultObject()).getResultDataSet();

                // The '%COMPUTERNAME%\' prefix is expected to be stripped from InstalledBy,
                // leaving 'admin'. Dates compare via DateTime.ToString, so the expected strings
                // follow the test culture.
                Assert.Equal(new[] { "KB4012212|Security Update|admin|" + new DateTime(2017, 3, 14), "KB958644|Security Update|admin|" + new DateTime(2008, 10, 23),
                        "KB3139914|Security Update|admin|" + filetime, "KB3000000|Security Update|admin|" },
                    TestMachine.rows(result.Tables["WinUpdates"]));
                // Patches lists five bulletins in a fixed order, each with True or False; two of
                // them stay False here.
                Assert.Equal(new[] { "MS17-010|True", "MS16-032|True", "MS08-067|True", "MS08-068|False", "MS09-001|False" }, TestMachine.rows(result.Tables["Patches"]));
            }
        }

        [Fact]
        public void noHotfixesGiveNoPatchesRows()
        {
            using (TestMachine machine = new TestMachine())
            {
                // With no hotfixes, both tables exist but stay empty; Patches gets no all-False
                // rows.
                machine.cimv2("");

                DataSet result = new WinUpdatesSearcher(new ConcreteResultObject()).getResultDataSet();

                Assert.Empty(result.Tables["WinUpdates"].Rows);
                Assert.Empty(result.Tables["Patches"].Rows);
            }
        }

        /// <summary>
        /// Writes the HKLM values SystemInfoCollector reads. machine.key records each path so
        /// Dispose can delete it. The two Active Setup keys differ in one character: the first is
        /// always 1 (IEesc_admins), the second takes ie_esc_users. The two port numbers differ so
        /// rdp_port_a and rdp_port_b can be told apart.
        /// </summary>
        static void systemRegistry(TestMachine machine, int enable_lua, int ie_esc_users)
        {
            machine.key(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").SetValue("ProductName", "Windows Server 2016 Standard");
            machine.key(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System").SetValue("EnableLUA", enable_lua);
            machine.key(@"SOFTWARE\Microsoft\Active Setup\Installed Components\{A509B1A8-37EF-4b3f-8CFC-4F3A74704073}").SetValue("IsInstalled", 1);
            machine.key(@"SOFTWARE\Microsoft\Active Setup\Installed Components\{A509B1A7-37EF-4b3f-8CFC-4F3A74704073}").SetValue("IsInstalled", ie_esc_users);
            machine.key(@"SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations\RDP-Tcp").SetValue("PortNumber", 3389);
            machine.key(@"SYSTEM\CurrentControlSet\Control\Terminal Server\Wds\rdpwd\Tds\tcp").SetValue("PortNumber", 3390);
        }

        [Fact]
        public void systemInfoReadsTheRegistryTheDomainAndTheInterfaces()
        {
            using (TestMachine machine = new TestMachine())
            {
                systemRegistry(machine, 0, 0);
                machine.cimv2("<Win32_ComputerSystem Name='%COMPUTERNAME%' Domain='corp.example.com' PartOfDomain='True' />");

                DataSet result = new SystemInfoCollector(new ConcreteResultObject()).getResultDataSet();

                DataRow info = result.Tables["SystemInfo"].Rows[0];
                // EnableLUA 0 reads as 'off' and IsInstalled 0 as 'disabled'. PartOfDomain True
                // makes the domain name appear.
                Assert.Equal("Windows Server 2016 Standard|off|enabled|disabled|3389|3390|corp.example.com", String.Join("|", info["OSName"], info["uac"],
                    info["IEesc_admins"], info["IEesc_users"], info["rdp_port_a"], info["rdp_port_b"], info["domain_name_full"]));
                // Interfaces come from the real network stack, so only the loopback row is
                // checked.
                Assert.Contains(result.Tables["Interfaces"].Rows.Cast<DataRow>(), r => r["ip_addr"].Equals("127.0.0.1") && r["subnet_mask"].Equals("255.0.0.0"));
            }
        }

        [Fact]
        public void systemInfoTellsUacOnIeEscEnabledAndNoDomain()
        {
            using (TestMachine machine = new TestMachine())
            {
                systemRegistry(machine, 1, 1);
                machine.cimv2("<Win32_ComputerSystem Name='%COMPUTERNAME%' Domain='WORKGROUP' PartOfDomain='False' />");

                DataRow info = new SystemInfoCollector(new ConcreteResultObject()).getResultDataSet().Tables["SystemInfo"].Rows[0];

                // PartOfDomain False leaves domain_name_full empty even though Domain holds
                // 'WORKGROUP'.
                Assert.Equal("on|enabled|", String.Join("|", info["uac"], info["IEesc_users"], info["domain_name_full"]));
            }
        }
    }
}
