/*
 * Checks the login audit and the event-log builders against XML event logs written under windir.
 * Each builder is driven through LogRetriever. The 261 and 462x lists then feed a
 * ComplexLoginAuditBuilder inside LoginAuditLogsDirector, which yields the brute-force, per-user
 * and remote-login tables. One test captures Trace output to read the director's per-chain summary
 * line. Other tests run the whole program to check its log tables, or read a single builder's
 * list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ServVulnCheck.Decorators;
using ServVulnCheck.EvtLogBuilders;
using Xunit;

namespace ServVulnCheck.Tests
{
    public class LoginAuditTests
    {
        /// <summary>
        /// Provider names. With '/Operational' appended they also name the log file;
        /// TestMachine.log turns the '/' into '%4'.
        /// </summary>
        const string RCM = "Microsoft-Windows-TerminalServices-RemoteConnectionManager";
        const string LSM = "Microsoft-Windows-TerminalServices-LocalSessionManager";
        static readonly DateTime t = new DateTime(2018, 3, 5, 10, 0, 0, DateTimeKind.Local);

        /// <summary>
        /// The builder must be set before constructLogList, and the list can be read only after
        /// that call.
        /// </summary>
        static List<EvtLog> read(EvtLogLstBuilder builder)
        {
            LogRetriever retriever = new LogRetriever();
            retriever.evtLogBuilder = builder;
            retriever.constructLogList();
            return retriever.getEvtLogLst();
        }

        // As Program joins them: the 261 and 462x lists, then the director with thresholds 5 and 300.
        static DataSet audit()
        {
            // From the tests below, 5 is the failure count a chain needs to be reported, and 300
            // is the gap in seconds that splits a chain, while 299 does not.
            List<EvtLog> logs_261 = read(new Logs261Builder());
            LoginAuditLogsDirector director = new LoginAuditLogsDirector(new ConcreteResultObject());
            director.loginAuditBuilder = new ComplexLoginAuditBuilder(logs_261, read(new Logs462xBuilder()), 5, 300);
            director.constructLoginAudit();
            return director.getLoginAudit().getResultDataSet();
        }

        [Fact]
        public void loginAuditFindsBruteForceLocalFailuresAndPublicRemoteLogins()
        {
            using (TestMachine machine = new TestMachine())
            {
                List<string> security = new List<string>();
                // Five remote failures 10 s apart from one public address, from t to t+40 s, make
                // one brute-force row.
                for (int i = 0; i < 5; i++)
                {
                    security.Add(machine.logon(4625, t.AddSeconds(10 * i), "Administrator", "CORP", 3, "203.0.113.50", "KALI"));
                }
                for (int i = 0; i < 5; i++)
                {
                    security.Add(machine.logon(4625, t.AddMinutes(30).AddSeconds(i), "bob", "%COMPUTERNAME%", 2, "127.0.0.1"));
                }
                // Two successes with logon type 10: the public address is listed in
                // SuccessfulRemoteLogins, the private one only in the counts.
                security.Add(machine.logon(4624, t.AddHours(1), "alice", "%COMPUTERNAME%", 10, "198.51.100.7"));
                security.Add(machine.logon(4624, t.AddHours(2), "alice", "%COMPUTERNAME%", 10, "192.168.1.20"));
                machine.log("Security", security.ToArray());

                DataSet result = audit();

                // Users in the list end with ', '. A CORP user keeps its domain prefix, while bob,
                // in the '%COMPUTERNAME%' domain, is shown without one.
                Assert.Equal(new[] { "203.0.113.50|KALI|5|CORP\\Administrator, " },
                    TestMachine.rows(result.Tables["UnsuccessfulRemoteLoginBySrc"], "source_ip", "source_workst", "attempts_count", "users"));
                Assert.Equal(new[] { "bob|5|LOCAL", "CORP\\Administrator|5|REMOTE" },
                    TestMachine.rows(result.Tables["UnsuccessfulLoginAttemptsByUser"], "user", "attempts_count", "type"));
                Assert.Equal(new[] { "alice|198.51.100.7|" + t.AddHours(1) },
                    TestMachine.rows(result.Tables["SuccessfulRemoteLogins"], "account", "source_ip", "date"));
                DataTable stats = result.Tables["UserLoginStatistics"];
                // alice has two remote successes even though only one appears in
                // SuccessfulRemoteLogins.
                Assert.Equal(new[] { "bob|0|5|0|0", "CORP\\Administrator|0|0|0|5", "alice|0|0|2|0" },
                    TestMachine.rows(stats, "user", "local_successful_count", "local_failed_count", "remote_successful_count", "remote_failed_count"));
                // Empty cells mean no events of that kind. bob's local failures run from t+30 m to
                // t+30 m 4 s; alice's remote successes run from t+1 h to t+2 h.
                Assert.Equal(new[] { "|" + t.AddMinutes(30) + "|" + t.AddMinutes(30).AddSeconds(4) + "||||",
                        "|||||" + t + "|" + t.AddSeconds(40), "|||" + t.AddHours(1) + "|" + t.AddHours(2) + "||" },
                    TestMachine.rows(stats, "local_successful_first", "local_failed_first", "local_failed_last",
                        "remote_successful_first", "remote_successful_last", "remote_failed_first", "remote_failed_last"));
            }
        }

        [Fact]
        public void chainsSplitOnASuccessOrALongGapDropNtAuthorityAndPairTheir261Records()
        {
            using (TestMachine machine = new TestMachine())
            {
                List<string> security = new List<string>();
                // 203.0.113.1: three failures, a success, three more; 203.0.113.2: three, 300 s, three.
                for (int i = 0; i < 6; i++)
                {
                    if (i == 3)
                    {
                        security.Add(machine.logon(4624, t.AddSeconds(i), "eve", "CORP", 3, "203.0.113.1"));
                    }
                    security.Add(machine.logon(4625, t.AddSeconds(i), "eve", "CORP", 3, "203.0.113.1"));
                    security.Add(machine.logon(4625, t.AddMinutes(10).AddSeconds(i < 3 ? i : 299 + i), "eve", "CORP", 3, "203.0.113.2"));
                }
                // 203.0.113.3: five failures 299 s apart make one chain; NT AUTHORITY's are dropped.
                for (int i = 0; i < 5; i++)
                {
                    // Offsets 0, 299, 598, 897 and 1196 s keep every gap below 300, so this makes
                    // one chain of five.
                    security.Add(machine.logon(4625, t.AddHours(1).AddSeconds(299 * i), "mallory", "CORP", 3, "203.0.113.3"));
                    // Five quick NT AUTHORITY failures would make a chain; the assertions expect
                    // them gone from every table checked.
                    security.Add(machine.logon(4625, t.AddHours(3).AddSeconds(i), "SYSTEM", "NT AUTHORITY", 3, "203.0.113.4"));
                }
                machine.log("Security", security.ToArray());
                // Two 261 records inside the chain's window (from 7 s before its first failure), one before it.
                machine.log(RCM + "/Operational", machine.evt(RCM, 261, t.AddHours(1).AddSeconds(-8), ""),
                    machine.evt(RCM, 261, t.AddHours(1).AddSeconds(-7), ""), machine.evt(RCM, 261, t.AddHours(1).AddSeconds(600), ""));

                // The summary line goes only to Trace, so a listener captures it. It is removed in
                // finally so later tests do not write into this writer.
                StringWriter trace = new StringWriter();
                TextWriterTraceListener listener = new TextWriterTraceListener(trace);
                Trace.Listeners.Add(listener);
                DataSet result;
                try
                {
                    result = audit();
                }
                finally
                {
                    Trace.Listeners.Remove(listener);
                }

                Assert.Equal(new[] { "203.0.113.3|5|CORP\\mallory, " },
                    TestMachine.rows(result.Tables["UnsuccessfulRemoteLoginBySrc"], "source_ip", "attempts_count", "users"));
                Assert.DoesNotContain(result.Tables["UserLoginStatistics"].Rows.Cast<DataRow>(), r => r["user"].ToString().Contains("SYSTEM"));
                // The date in the summary is the chain's first failure, t+1 h.
                Assert.Contains("462x LOGS: 5  THEIR 261 LOGS: 2  DATE: " + t.AddHours(1), trace.ToString());
            }
        }

        [Fact]
        public void logTablesHoldTheSessionConnectionAndSecurityEventsInProgramsColumns()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Empty output lets the Netstat collector of the full program run with nothing to
                // parse.
                machine.program("netstat", "");
                machine.log("Security", machine.logon(4624, t, "alice", "CORP", 10, "198.51.100.7", "HOMEPC"));
                // evt numbers records in call order: the logon is 1, these two LSM events 2 and 3,
                // the RCM event 4.
                machine.log(LSM + "/Operational",
                    machine.evt(LSM, 21, t.AddSeconds(2), "<UserData><EventXML xmlns='Event_NS'><User>CORP\\alice</User><SessionID>2</SessionID><Address>198.51.100.7</Address></EventXML></UserData>"),
                    machine.evt(LSM, 24, t.AddSeconds(3), "<UserData><EventXML xmlns='Event_NS'><User>CORP\\alice</User><SessionID>2</SessionID><Address>198.51.100.7</Address></EventXML></UserData>"));
                machine.log(RCM + "/Operational",
                    machine.evt(RCM, 1149, t.AddSeconds(-1), "<UserData><EventXML xmlns='Event_NS'><Param1>alice</Param1><Param2>CORP</Param2><Param3>198.51.100.7</Param3></EventXML></UserData>"));

                DataSet tables;
                using (ZipArchive zip = machine.runProgram())
                {
                    tables = TestMachine.tables(zip);
                }

                string host = Environment.MachineName;
                // The Security row takes its workstation from WorkstationName, here HOMEPC.
                Assert.Equal(new[] { "4624|1|198.51.100.7|CORP|alice|10|NtLmSsp|HOMEPC|" + TestMachine.xml(t) },
                    TestMachine.rows(tables.Tables["security_logs"], "event_id", "event_record_id", "source_ip", "domain", "user", "logon_type", "logon_process_name", "workstation_name", "log_time"));
                // Only event 21 appears; event 24 (record 3) is left out. 'CORP\alice' is split
                // into domain and user, and workstation_name is the local host.
                Assert.Equal(new[] { "21|2|198.51.100.7|CORP|alice|" + host + "|" + TestMachine.xml(t.AddSeconds(2)) },
                    TestMachine.rows(tables.Tables["terminalservices_localsessionmanager"], "event_id", "event_record_id", "source_ip", "domain", "user", "workstation_name", "log_time"));
                // For 1149, user, domain and address come from Param1, Param2 and Param3.
                Assert.Equal(new[] { "1149|4|198.51.100.7|CORP|alice|" + host + "|" + TestMachine.xml(t.AddSeconds(-1)) },
                    TestMachine.rows(tables.Tables["terminalservices_remoteconnectionmanager"], "event_id", "event_record_id", "source_ip", "domain", "user", "workstation_name", "log_time"));
            }
        }

        [Fact]
        public void appsEventsAreMsiInstallerRemovalsAndReconfigurations()
        {
            using (TestMachine machine = new TestMachine())
            {
                // Name is the first Data element and publisher the fifth; the others only fill the
                // positions between.
                Func<string, int, string, string> msi = (provider, id, name) => machine.evt(provider, id, t,
                    "<EventData><Data>" + name + "</Data><Data>1.0</Data><Data>1033</Data><Data>0</Data><Data>Vendor Ltd.</Data></EventData>");
                // Only MsiInstaller 1034 and 1035 are expected. MsiInstaller 1033 and a 1034 from
                // another provider are dropped.
                machine.log("Application", msi("MsiInstaller", 1034, "Old Tool"), msi("MsiInstaller", 1035, "Reader"),
                    msi("MsiInstaller", 1033, "New Tool"), msi("Application Error", 1034, "Crash"));

                DataSet result = new AppsInfoCollector(new ConcreteResultObject()).getResultDataSet();

                Assert.Equal(new[] { "1034|Old Tool|Vendor Ltd.|" + t, "1035|Reader|Vendor Ltd.|" + t },
                    TestMachine.rows(result.Tables["AppsEvents"], "event_id", "app_name", "app_publisher", "log_time"));
            }
        }

        [Fact]
        public void event56RecordsWithoutAnAddressAreSkipped()
        {
            using (TestMachine machine = new TestMachine())
            {
                // The popup record has a single Data element and must be skipped. The TermDD
                // record carries its address in the second Data element.
                machine.log("System", machine.evt("Application Popup", 56, t, "<EventData><Data>popup</Data></EventData>"),
                    machine.evt("TermDD", 56, t.AddSeconds(1), "<EventData><Data>\\Device\\Termdd</Data><Data>203.0.113.9</Data></EventData>"));

                Assert.Equal(new[] { "203.0.113.9" }, read(new Logs56Builder()).Select(l => l.source_ip));
            }
        }

        [Fact]
        public void aMissingLogLeavesTheListEmpty()
        {
            using (TestMachine machine = new TestMachine())
            {
                // No log files are written, so each builder must return an empty list rather than
                // fail.
                foreach (EvtLogLstBuilder builder in new EvtLogLstBuilder[] { new Logs261Builder(), new Logs462xBuilder(),
                    new LogsMSWin1(), new LogsMSWin2(), new LogsUGBuilder(), new LogsApplBuilder() })
                {
                    Assert.Empty(read(builder));
                }
            }
        }
    }
}
