/*
 * Checks the decorators that add the hosts, installed-apps and firewall tables. They work from a
 * hosts file under windir, registry Uninstall keys and a netsh script's output. Each decorator
 * wraps another result object, so getResultDataSet on the outermost one returns the tables of the
 * whole chain.
 */
using System;
using System.Data;
using System.Linq;
using ServVulnCheck.Decorators;
using Xunit;

namespace ServVulnCheck.Tests
{
    public class DecoratorsTests
    {
        [Fact]
        public void hostsTableHasARowForEachNameAndSkipsCommentsAndBlankLines()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Comment lines, including a commented-out entry, and blank or space-only lines
                // give no rows. One line with two names and a trailing comment gives one row per
                // name.
                machine.file("System32/drivers/etc/hosts",
                    "# Copyright (c) 1993-2009 Microsoft Corp.\r\n#\t127.0.0.1       localhost\r\n\r\n   \r\n" +
                    "10.0.0.5\tintranet  intranet.corp.local   # file server\r\n::1 localhost\r\n");

                DataSet result = new HostsInfoCollector(new ConcreteResultObject()).getResultDataSet();

                Assert.Equal(new[] { "10.0.0.5|intranet", "10.0.0.5|intranet.corp.local", "::1|localhost" }, TestMachine.rows(result.Tables["Hosts"]));
            }
        }

        [Fact]
        public void missingHostsFileLeavesHostsOutAndTheOtherTablesIn()
        {
            using (TestMachine machine = new TestMachine())
            {
                // With no hosts file the Hosts table is absent, not empty, while the outer
                // AppsInfoCollector still adds its two tables.
                DataSet result = new AppsInfoCollector(new HostsInfoCollector(new ConcreteResultObject())).getResultDataSet();

                Assert.Null(result.Tables["Hosts"]);
                Assert.NotNull(result.Tables["InstalledApps"]);
                Assert.NotNull(result.Tables["AppsEvents"]);
            }
        }

        [Fact]
        public void installedAppsComeFromBothUninstallViewsAndNeedADisplayName()
        {
            using (TestMachine machine = new TestMachine())
            {
                var app = machine.key(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\7-Zip");
                app.SetValue("DisplayName", "7-Zip 16.04 (x64)");
                app.SetValue("DisplayVersion", "16.04");
                app.SetValue("Publisher", "Igor Pavlov");
                app.SetValue("InstallDate", "20170301");
                // This key has no DisplayName, so it must be left out of the table.
                machine.key(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\KB4012212").SetValue("ParentKeyName", "OperatingSystem");
                // The WOW6432Node view is read too. Its row keeps empty version, publisher and
                // date.
                machine.key(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{26A24AE4}").SetValue("DisplayName", "Java 8 Update 111");

                DataSet result = new AppsInfoCollector(new ConcreteResultObject()).getResultDataSet();

                // InstallDate stays the raw registry string, not a parsed date.
                Assert.Equal(new[] { "7-Zip 16.04 (x64)|16.04|Igor Pavlov|20170301", "Java 8 Update 111|||" }, TestMachine.rows(result.Tables["InstalledApps"]));
            }
        }

        [Fact]
        public void firewallTableHoldsEachSettingOfEachProfile()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Each 'X Profile Settings:' heading sets the profile name, up to the word
                // Profile. Dashes, blank lines, the 'Logging:' sub-heading and 'Ok.' give no rows,
                // and MaxFileSize still belongs to Domain. Names may contain single spaces; the
                // long run of spaces separates the value.
                machine.program("netsh",
                    "\r\nDomain Profile Settings:\r\n----------------------------------------------------------------------\r\n" +
                    "State                                 ON\r\nFirewall Policy                       BlockInbound,AllowOutbound\r\n\r\n" +
                    "Logging:\r\nMaxFileSize                           4096\r\n\r\n" +
                    "Public Profile Settings:\r\n----------------------------------------------------------------------\r\n" +
                    "State                                 OFF\r\n\r\nOk.\r\n\r\n");

                DataSet result = new NetshAdvf(new ConcreteResultObject()).getResultDataSet();

                Assert.Equal(new[] { "Domain|State|ON", "Domain|Firewall Policy|BlockInbound,AllowOutbound", "Domain|MaxFileSize|4096", "Public|State|OFF" },
                    TestMachine.rows(result.Tables["Firewall"]));
            }
        }
    }
}
