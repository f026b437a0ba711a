/*
 * Builds a login audit from Security logon records and 261 connection records. It splits the
 * records into local and non-local sets, then groups consecutive 4625 records into chains. Each
 * chain, and each qualifying remote 4624, is paired with the 261 records from a few seconds before
 * it. The results are reduced to four DataTables gathered in one DataSet. Steps share state
 * through _loginAudit, the per-user counters and _l_users, so order matters: local list before its
 * 4624/4625 splits, rest list before the RDP lists, RDP lists before their _d lists, all lists
 * before the tables, tables before the DataSet. Counters only grow, so running a step twice
 * doubles its counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace ServVulnCheck
{
    class ComplexLoginAuditBuilder : LoginAuditBuilder
    {
        /// <summary>
        /// 261 records matched against chains by time alone; only their log_time is read in this
        /// class.
        /// </summary>
        private List<EvtLog> _logs_261;
        /// <summary>
        /// Security records in the order the reader returned them; chaining and the neighbour
        /// checks in buildRdp4624List rely on that order.
        /// </summary>
        private List<EvtLog> _logs_462x;
        /// <summary>
        /// Minimum chain length for a row in tables 2 and 3; with 3, chains of one or two failures
        /// are left out.
        /// </summary>
        private int _b_force_th;
        /// <summary>
        /// Largest gap in seconds, exclusive, between two consecutive failures that keeps them in
        /// one chain; see timeDiffOk.
        /// </summary>
        private int _log_fail_chain_th;
        /// <summary>
        /// Distinct domain users in first-seen order, fed by the list and chain builders; each
        /// becomes one row of table 1, so that table only reflects users seen by steps run before
        /// it.
        /// </summary>
        private List<String> _l_users = new List<String>();
        /// <summary>
        /// Per-user counters keyed by domain_user; the list builders increment them and fillTable1
        /// copies them into the count columns of table 1.
        /// </summary>
        private Dictionary<String, int> local_ok_count = new Dictionary<String, int>();
        private Dictionary<String, int> local_fail_count = new Dictionary<String, int>();
        private Dictionary<String, int> rem_ok_count = new Dictionary<String, int>();
        private Dictionary<String, int> rem_fail_count = new Dictionary<String, int>();

        public ComplexLoginAuditBuilder(List<EvtLog> logs_261, List<EvtLog> logs_462x, int b_force_th, int log_fail_chain_th)
        {
            _logs_261 = logs_261;
            _logs_462x = logs_462x;
            _b_force_th = b_force_th;
            _log_fail_chain_th = log_fail_chain_th;
            Trace.WriteLine("ComplexLoginAuditBuilder Object Created");
        }

        /// <summary>
        /// Keeps every record with a local host address, whatever its event id, and registers its
        /// user; the 4624 and 4625 splits below read this list, so it must run first.
        /// </summary>
        public override void buildLocalLoginList()
        {
            List<EvtLog> tmp_logs = new List<EvtLog>();
            foreach (EvtLog log in _logs_462x)
            {
                if (log.hasLocalHostIp())
                {
                    tmp_logs.Add(log);
                    add_l_user(log.domain_user);
                }
            }

            this._loginAudit.local_login_logs = tmp_logs;
            Trace.WriteLine("buildLocalLoginList");
        }

        public override void buildLocal4625List()
        {
            List<EvtLog> tmp_logs = new List<EvtLog>();
            // Each local 4625 is kept and counted per user: a user with three such records ends
            // with local_fail_count 3.
            foreach (EvtLog log in this._loginAudit.local_login_logs)
            {
                if (log.hasLocalHostIp() && log.event_id == 4625)
                {
                    tmp_logs.Add(log);

                    if (!local_fail_count.ContainsKey(log.domain_user))
                    {
                        local_fail_count.Add(log.domain_user, 1);
                    }
                    else
                    {
                        local_fail_count[log.domain_user] = local_fail_count[log.domain_user] + 1;
                    }
                }
            }

            this._loginAudit.local_4625_logs = tmp_logs;
            Trace.WriteLine("buildLocal4625List");
        }

        public override void buildLocal4624List()
        {
            List<EvtLog> tmp_logs = new List<EvtLog>();
            // Same pass as buildLocal4625List for 4624 records, filling local_ok_count instead.
            foreach (EvtLog log in this._loginAudit.local_login_logs)
            {
                if (log.hasLocalHostIp() && log.event_id == 4624)
                {
                    tmp_logs.Add(log);

                    if (!local_ok_count.ContainsKey(log.domain_user))
                    {
                        local_ok_count.Add(log.domain_user, 1);
                    }
                    else
                    {
                        local_ok_count[log.domain_user] = local_ok_count[log.domain_user] + 1;
                    }
                }
            }

            this._loginAudit.local_4624_logs = tmp_logs;
            Trace.WriteLine("buildLocal4624List");
        }

        public override void buildTheRestLogsList()
        {
            List<EvtLog> tmp_logs = new List<EvtLog>();
            foreach (EvtLog log in _logs_462x)
            {
                // Everything without a local host address except 4634 records, in original order;
                // both RDP builders and the remote chains of table 2 read this list.
                if (!log.hasLocalHostIp() && log.event_id != 4634)
                {
                    tmp_logs.Add(log);
                }
            }
            this._loginAudit.the_rest_logs = tmp_logs;
            Trace.WriteLine("buildTheRestLogsList");
        }

        public override void buildRdp4625List()
        {
            List<RdpConnLog> tmp_logs = new List<RdpConnLog>();
            // Failures are chained by identical source_ip; each chain becomes one RdpConnLog
            // holding the 261 records from 7 seconds before its first failure up to its last.
            List<List<EvtLog>> chains = getAttemptChains(this._loginAudit.the_rest_logs, "source_ip");
            foreach (var chain in chains)
            {
                DateTime min;
                DateTime max;

                if (chain.Count() > 1) {
                    // Example: a chain from 10:00:05 to 10:00:20 collects 261 records stamped
                    // 09:59:58 through 10:00:20, both ends included; a single failure gets the 7
                    // seconds before it.
                    min = chain.First().log_time.Value.Subtract(new TimeSpan(0, 0, 7));  // be inside range
                    max = chain.Last().log_time.Value;
                }
                else
                {
                    min = chain.First().log_time.Value.Subtract(new TimeSpan(0, 0, 7));  // be inside range
                    max = chain.First().log_time.Value;
                }
               
                List<EvtLog> correspond_261_logs = new List<EvtLog>();
                foreach (EvtLog log in this._logs_261)
                {
                    // log_time is nullable, so a 261 record with no time compares false on both
                    // sides and is never matched.
                    if (log.log_time >= min && log.log_time <= max)
                    {
                        correspond_261_logs.Add(log);
                    }
                }
                tmp_logs.Add(new RdpConnLog(chain, correspond_261_logs));
            }

            this._loginAudit.rdp_4625_logs = tmp_logs;
            Trace.WriteLine("buildRdp4625List");
            return;
        }

        public override void buildRdp4625_d_List()
        {
            var tmp_logs = new List<EvtLog>();
            // Flattens every failure chain into one list and counts each entry per user in
            // rem_fail_count; rdp_4625_logs must already be built.
            foreach (var log in this._loginAudit.rdp_4625_logs)
            {
                foreach (var sub_log in log.logs_462x)
                {
                    tmp_logs.Add(sub_log);
                    if (!rem_fail_count.ContainsKey(sub_log.domain_user))
                    {
                        rem_fail_count.Add(sub_log.domain_user, 1);
                    }
                    else
                    {
                        rem_fail_count[sub_log.domain_user] = rem_fail_count[sub_log.domain_user] + 1;
                    }
                }
            }

            this._loginAudit.rdp_4625_logs_d = tmp_logs;
            Trace.WriteLine("buildRdp4625_d_List");
            return;
        }

        public override void buildRdp4624List()
        {
            List<EvtLog> tmp_logs = this._loginAudit.the_rest_logs;
            List<List<EvtLog>> chains = new List<List<EvtLog>>();
            List<RdpConnLog> con_logs = new List<RdpConnLog>();
            // These logon types count only when isSomeRemoteIp holds; type 10 counts regardless of
            // address.
            List<int> must_anyway_logon_types = new List<int>() { 7, 8, 11 };

            for (int i = 0; i < tmp_logs.Count; i++)
            {
                if (tmp_logs[i].event_id == 4624)      // Successful Logon Events
                {
                    List<EvtLog> some_chain;
                    if (tmp_logs[i].logon_type == 10 || (must_anyway_logon_types.Contains(tmp_logs[i].logon_type) && tmp_logs[i].isSomeRemoteIp()))
                    {
                        some_chain = new List<EvtLog>();
                        some_chain.Add(tmp_logs[i]);
                        add_l_user(tmp_logs[i].domain_user);

                        // With two or more records before it, the two directly preceding records
                        // are prepended only if both are type 3 4624 records with the same
                        // workstation_name; if either check fails, nothing is prepended.
                        if (i >= 2)
                        {
                            if (tmp_logs[i - 1].logon_type == 3 && tmp_logs[i - 2].logon_type == 3
                                && tmp_logs[i - 1].workstation_name == tmp_logs[i - 2].workstation_name
                                && tmp_logs[i - 1].event_id == 4624 && tmp_logs[i - 2].event_id == 4624)
                            {
                                some_chain.Insert(0, tmp_logs[i - 1]);
                                some_chain.Insert(0, tmp_logs[i - 2]);
                            }
                        }
                        else if (i >= 1)
                        {
                            if (tmp_logs[i - 1].logon_type == 3 && tmp_logs[i - 1].event_id == 4624)
                            {
                                some_chain.Insert(0, tmp_logs[i - 1]);
                            }
                        }
                        chains.Add(some_chain);
                    }

                    // A remote type 3 4624 also forms a chain of its own, independently of the
                    // branch above, so such a record may appear both prepended to a later chain
                    // and alone.
                    if (tmp_logs[i].logon_type == 3 && tmp_logs[i].isSomeRemoteIp())
                    {
                        some_chain = new List<EvtLog>();
                        some_chain.Add(tmp_logs[i]);
                        add_l_user(tmp_logs[i].domain_user);

                        chains.Add(some_chain);
                    }
                }
            }

            foreach (var chain in chains)
            {
                // The window runs from 10 seconds before the first record of the chain up to that
                // record, and with prepended records that is the earliest of them: a first record
                // at 12:00:30 matches 261 records from 12:00:20 to 12:00:30.
                DateTime min = chain[0].log_time.Value.Subtract(new TimeSpan(0, 0, 10));
                DateTime max = chain[0].log_time.Value;
                List<EvtLog> correspond_261_logs = new List<EvtLog>();

                foreach (var log in _logs_261)
                {
                    if (log.log_time >= min && log.log_time <= max)
                    {
                        correspond_261_logs.Add(log);
                    }
                }

                con_logs.Add(new RdpConnLog(chain, correspond_261_logs));
            }

            this._loginAudit.rdp_4624_logs = con_logs;
            Trace.WriteLine("buildRdp4624List");
            return;
        }

        public override void buildRdp4624_d_List()
        {
            // Type 3 is included here, so prepended type 3 records survive the flattening only
            // when isSomeRemoteIp holds for them.
            List<int> must_anyway_logon_types = new List<int>() { 3, 7, 8, 11 };

            this._loginAudit.rdp_4624_logs_d = new List<EvtLog>();
            foreach (var log in this._loginAudit.rdp_4624_logs)
            {
                foreach (var sub_log in log.logs_462x)
                {
                    // Each kept record is also counted per user in rem_ok_count, which feeds
                    // remote_successful_count in table 1.
                    if (sub_log.logon_type == 10 || (sub_log.isSomeRemoteIp() && must_anyway_logon_types.Contains(sub_log.logon_type)))
                    {
                        this._loginAudit.rdp_4624_logs_d.Add(sub_log);
                        if (!rem_ok_count.ContainsKey(sub_log.domain_user))
                        {
                            rem_ok_count.Add(sub_log.domain_user, 1);
                        }
                        else
                        {
                            rem_ok_count[sub_log.domain_user] = rem_ok_count[sub_log.domain_user] + 1;
                        }
                    }
                }
            }
            Trace.WriteLine("buildRdp4624_d_List");
            return;
        }

        public override void buildStatsTable1()
        {
            DataTable table = new DataTable("UserLoginStatistics");

            table.Columns.Add("user", typeof(string));
            table.Columns.Add("local_successful_first", typeof(DateTime));
            table.Columns.Add("local_successful_last", typeof(DateTime));
            table.Columns.Add("local_failed_first", typeof(DateTime));
            table.Columns.Add("local_failed_last", typeof(DateTime));
            table.Columns.Add("remote_successful_first", typeof(DateTime));
            table.Columns.Add("remote_successful_last", typeof(DateTime));
            table.Columns.Add("remote_failed_first", typeof(DateTime));
            table.Columns.Add("remote_failed_last", typeof(DateTime));
            table.Columns.Add("local_successful_count", typeof(int));
            table.Columns.Add("local_failed_count", typeof(int));
            table.Columns.Add("remote_successful_count", typeof(int));
            table.Columns.Add("remote_failed_count", typeof(int));

            // Every known user gets a row up front with empty dates and zero counts, so fillTable1
            // only updates existing rows.
            foreach (var user in _l_users)
            {
                table.Rows.Add(user, null, null, null, null, null, null, null, null, 0, 0, 0, 0);
            }

            // Column indexes follow the order above: 1-2 local success dates, 3-4 local failure
            // dates, 5-6 remote success dates, 7-8 remote failure dates, 9-12 the counters.
            fillTable1(this._loginAudit.local_4624_logs, _l_users, table, 1, 2, 9);
            fillTable1(this._loginAudit.local_4625_logs, _l_users, table, 3, 4, 10);
            fillTable1(this._loginAudit.rdp_4624_logs_d, _l_users, table, 5, 6, 11);
            fillTable1(this._loginAudit.rdp_4625_logs_d, _l_users, table, 7, 8, 12);

            this._loginAudit.stats_table1 = table;
            Trace.WriteLine("buildStatsTable1");
            return;
        }

        public override void buildStatsTable2()
        {
            DataTable table = new DataTable("UnsuccessfulLoginAttemptsByUser");

            table.Columns.Add("user", typeof(string));
            table.Columns.Add("date", typeof(DateTime));
            table.Columns.Add("date2", typeof(DateTime));
            table.Columns.Add("attempts_count", typeof(int));
            table.Columns.Add("type", typeof(string));

            // Remote failures are chained by domain_user here rather than by source_ip, so one
            // user's quick failures from different addresses form one chain.
            var chains = getAttemptChains(this._loginAudit.the_rest_logs, "domain_user");
            // The local list holds only 4625 records, so it breaks into chains only on a user
            // change or a gap of _log_fail_chain_th seconds or more.
            var chains2 = getAttemptChains(this._loginAudit.local_4625_logs, "domain_user");
            foreach (var chain in chains2)
            {
                if (chain.Count >= _b_force_th)
                {
                    table.Rows.Add(chain[0].domain_user, chain[0].log_time, chain.Last().log_time, chain.Count, "LOCAL");
                }
            }

            foreach (var chain in chains)
            {
                if (chain.Count >= _b_force_th)
                {
                    // The type column holds REMOTE for an address without a colon; an address
                    // containing one is written into that column as it is.
                    if (!chain[0].source_ip.Contains(":"))
                    {
                        table.Rows.Add(chain[0].domain_user, chain[0].log_time, chain.Last().log_time, chain.Count, "REMOTE");
                    }
                    else
                    {
                        table.Rows.Add(chain[0].domain_user, chain[0].log_time, chain.Last().log_time, chain.Count, chain[0].source_ip);
                    }
                }
            }

            this._loginAudit.stats_table2 = table;
            Trace.WriteLine("buildStatsTable2");
            return;
        }

        public override void buildStatsTable3()
        {
            DataTable table = new DataTable("UnsuccessfulRemoteLoginBySrc");

            table.Columns.Add("source_ip", typeof(string));
            table.Columns.Add("source_workst", typeof(string));
            table.Columns.Add("date", typeof(DateTime));
            table.Columns.Add("date2", typeof(DateTime));
            table.Columns.Add("attempts_count", typeof(int));
            table.Columns.Add("users", typeof(string));

            List<string> duplicate_u = new List<string>();
            string users = "";
            foreach (var rdp_con_log in this._loginAudit.rdp_4625_logs)
            {
                if (rdp_con_log.logs_462x.Count >= _b_force_th)
                {
                    foreach (var log in rdp_con_log.logs_462x)
                    {
                        // Each user is listed once per chain in first-seen order, followed by a
                        // comma and a space: failures by a, b, a give the text a, b with a
                        // trailing separator.
                        if (!duplicate_u.Contains(log.domain_user))
                        {
                            duplicate_u.Add(log.domain_user);
                            users = users + log.domain_user + ", ";
                        }
                    }

                    table.Rows.Add(rdp_con_log.logs_462x[0].source_ip, rdp_con_log.logs_462x[0].workstation_name, rdp_con_log.logs_462x[0].log_time.Value, rdp_con_log.logs_462x.Last().log_time.Value, rdp_con_log.logs_462x.Count, users);
                    // Reset per chain so one row's user list never carries into the next.
                    duplicate_u.Clear();
                    users = "";
                }
            }
            this._loginAudit.stats_table3 = table;
            Trace.WriteLine("buildStatsTable3");
            return;
        }

        public override void buildStatsTable4()
        {
            DataTable table = new DataTable("SuccessfulRemoteLogins");

            table.Columns.Add("account", typeof(string));
            table.Columns.Add("domain", typeof(string));
            table.Columns.Add("workstation", typeof(string));
            table.Columns.Add("source_ip", typeof(string));
            table.Columns.Add("date", typeof(DateTime));

            foreach (var log in this._loginAudit.rdp_4624_logs_d)
            {
                // Only logons from addresses outside the private ranges tested by isPrivateIP get
                // a row.
                if (!isPrivateIP(log.source_ip))
                {
                    table.Rows.Add(log.user, log.domain, log.workstation_name, log.source_ip, log.log_time.Value);
                }
            }

            this._loginAudit.stats_table4 = table;
            Trace.WriteLine("buildStatsTable4");
            return;
        }

        public override void buildStatsDataSet()
        {
            // Tables are added in order 1 to 4, so each stats table builder must have run before
            // this.
            this._loginAudit.stats_dataSet = new DataSet("LoginStatistics");
            this._loginAudit.stats_dataSet.Tables.Add(this._loginAudit.stats_table1);
            this._loginAudit.stats_dataSet.Tables.Add(this._loginAudit.stats_table2);
            this._loginAudit.stats_dataSet.Tables.Add(this._loginAudit.stats_table3);
            this._loginAudit.stats_dataSet.Tables.Add(this._loginAudit.stats_table4);

            Trace.WriteLine("buildStatsDataSet");
        }


        /// <summary>
        /// A linear search keeps first-seen order; its cost per call grows with the number of
        /// users.
        /// </summary>
        private void add_l_user(String domain_user)
        {
            if (!_l_users.Contains(domain_user))
            {
                _l_users.Add(domain_user);
            }
        }

        /// <summary>
        /// The first pass walks log_list forward and writes each user's first time into col_n1,
        /// while the second walks it backward and writes the last time into col_n2, with dup_list
        /// stopping repeats; user a at 09:00, 09:05, 09:10 gets 09:00 and 09:10. First and last are
        /// by list position, so they are earliest and latest only for a time-ordered list.
        /// </summary>
        private void fillTable1(List<EvtLog> log_list, List<string> user_list, DataTable table, int col_n1, int col_n2, int col_n3)
        {
            // Set first dates
            var dup_list = new List<string>();
            foreach (EvtLog log in log_list)
            {
                foreach (string user in user_list)
                {
                    if (log.domain_user == user)
                    {
                        if (!dup_list.Contains(user))
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                if (row["User"].ToString() == user)
                                {
                                    row.SetField(col_n1, log.log_time.Value);
                                    break;
                                }
                            }
                            dup_list.Add(user);
                            break;
                        }
                    }
                }
            }
            
            // Set last dates
            dup_list.Clear();
            for (int i = log_list.Count - 1; i >= 0; i--)
            {
                foreach (string user in user_list)
                {
                    if (log_list[i].domain_user == user)
                    {
                        if (!dup_list.Contains(user))
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                if (row["User"].ToString() == user)
                                {
                                    row.SetField(col_n2, log_list[i].log_time.Value);
                                    break;
                                }
                            }
                            dup_list.Add(user);
                            break;
                        }
                    }
                }
            }

            // Set the counters
            foreach (DataRow row in table.Rows)
            {
                // Counts come from the dictionaries, not from log_list; a user missing from a
                // dictionary keeps the zero written when its row was created.
                if (local_ok_count.ContainsKey(row["User"].ToString()))
                {
                    row.SetField(9, local_ok_count[row["User"].ToString()]);

                }
                if (local_fail_count.ContainsKey(row["User"].ToString()))
                {
                    row.SetField(10, local_fail_count[row["User"].ToString()]);
                }
                if (rem_ok_count.ContainsKey(row["User"].ToString()))
                {
                    row.SetField(11, rem_ok_count[row["User"].ToString()]);
                }
                if (rem_fail_count.ContainsKey(row["User"].ToString()))
                {
                    row.SetField(12, rem_fail_count[row["User"].ToString()]);
                }
            }
        }

        /// <summary>
        /// Walks the list once, comparing each record with the one before it. A 4625 joins the open
        /// chain when the previous record is also a 4625 with the same key and timeDiffOk holds;
        /// otherwise the open chain is stored and a new one starts. Any other event id stores and
        /// closes the open chain. The key is source_ip, or domain_user for any other key_var.
        /// Example with a threshold of 5: failures by u at 0s, 3s, 10s give chains [0s, 3s] and
        /// [10s].
        /// </summary>
        private List<List<EvtLog>> getAttemptChains(List<EvtLog> log_list, String key_var)
        {
            List<List<EvtLog>> list_of_chains = new List<List<EvtLog>>();

            EvtLog last_log = null;
            EvtLog prelast_log = null;

            string prelast_key;
            string last_key;

            List<EvtLog> tmp_chain = null;

            foreach (EvtLog log in log_list)
            {
                if (last_log != null)
                {
                    prelast_log = last_log;
                }
                last_log = log;
                if (last_log.event_id == 4625)
                {
                    // Only the first record of the list has no predecessor, so a leading 4625
                    // opens the first chain here.
                    if (prelast_log == null)
                    {
                        tmp_chain = new List<EvtLog>();
                        tmp_chain.Add(last_log);
                        add_l_user(last_log.domain_user);
                        continue;
                    }
                    if (key_var == "source_ip")
                    {
                        prelast_key = prelast_log.source_ip;
                        last_key = last_log.source_ip;
                    }
                    else if (key_var == "domain_user")
                    {
                        prelast_key = prelast_log.domain_user;
                        last_key = last_log.domain_user;
                    }
                    else
                    {
                        prelast_key = prelast_log.domain_user;
                        last_key = last_log.domain_user;
                    }

                    if ((prelast_log.event_id != 4625) || ((prelast_log.event_id == 4625)
                        && ((prelast_key != last_key) || (!timeDiffOk(prelast_log.log_time.Value, last_log.log_time.Value)))))
                    {
                        if (tmp_chain != null)
                        {
                            list_of_chains.Add(tmp_chain);
                        }

                        tmp_chain = new List<EvtLog>();
                        tmp_chain.Add(last_log);
                        add_l_user(last_log.domain_user);
                    }
                    else if ((prelast_log.event_id == 4625) && (prelast_key == last_key))
                    {
                        tmp_chain.Add(last_log);
                        add_l_user(last_log.domain_user);
                    }
                }
                else
                {
                    // A non-4625 record ends the run, so the next 4625 always starts a fresh
                    // chain.
                    if (tmp_chain != null)
                    {
                        list_of_chains.Add(tmp_chain);
                        tmp_chain = null;
                    }
                }
            }

            if (tmp_chain != null)
            {
                list_of_chains.Add(tmp_chain);
                tmp_chain = null;
            }

            return list_of_chains;
        }

        /// <summary>
        /// Strictly less: with a threshold of 5, a 4-second gap keeps the chain and a 5-second gap
        /// breaks it; a negative gap from out-of-order records also passes.
        /// </summary>
        private bool timeDiffOk(DateTime dateTime1, DateTime dateTime2)
        {
            if ((dateTime2 - dateTime1).TotalSeconds < _log_fail_chain_th) // In betweem Date Check
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the IPv4 private ranges of RFC 1918 by prefix: 10., 192.168. and 172.16. through
        /// 172.31., where 172.20. through 172.29. are matched by the regex.
        /// </summary>
        private bool isPrivateIP(string ip)
        {
            if (ip.StartsWith("10."))
            {
                return true;
            }
            else if (ip.StartsWith("192.168."))
            {
                return true;
            }
            else if (ip.StartsWith("172.16.") || ip.StartsWith("172.17.") || ip.StartsWith("172.18.") || ip.StartsWith("172.19.")
                || ip.StartsWith("172.30.") || ip.StartsWith("172.31."))
            {
                return true;
            }
            else if (Regex.IsMatch(ip, @"^172\.2\d\."))
            {
                return true;
            }
            return false;
        }
    }
}
