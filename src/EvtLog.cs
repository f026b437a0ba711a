/*
 * Holds one parsed Windows event record in one of three shapes: logon details, an installed
 * application's name and publisher, or up to five generic text parameters. The constructor that is
 * called chooses the shape. Builders create these objects and collect them in lists, and callers
 * then either print them to the trace log or copy them into DataTables. Fields that a constructor
 * does not take keep their defaults (null strings, zero ints), so readers must only use the fields
 * that match the record's shape. The row methods write values by position, so their argument order
 * is tied to the column order of the tables they fill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

namespace ServVulnCheck
{
    class EvtLog
    {
        int _event_id;
        int _event_record_id;
        string _source_ip;
        string _domain;
        string _user;
        int _logon_type;
        string _logon_process_name;
        string _workstation_name;
        DateTime? _log_time;

        /// <summary>
        /// Combined domain and user name, built once in the logon constructor. It stays null for
        /// records made by the other two constructors, and setting domain or user later does not
        /// rebuild it.
        /// </summary>
        string _domain_user;

        string _app_name;
        string _app_publisher;

        /// <summary>
        /// Untyped text slots filled by the eight-argument constructor. What each one holds depends
        /// on the event ID and on how the builder mapped that event's Data elements into them.
        /// </summary>
        string _param1;
        string _param2;
        string _param3;
        string _param4;
        string _param5;


        /// <summary>
        /// Builds a logon-shaped record; the app and param fields stay null.
        /// </summary>
        public EvtLog(int event_id, int event_record_id, string source_ip, string domain, string user, int logon_type,
            string logon_process_name, string workstation_name, DateTime? log_time)
        {
            _event_id = event_id;
            _event_record_id = event_record_id;
            _source_ip = source_ip;
            _domain = domain;
            _user = user;
            _logon_type = logon_type;
            _logon_process_name = logon_process_name;
            _log_time = log_time;

            _workstation_name = workstation_name;

            // The domain is prefixed only when it is non-empty and differs from this machine's
            // name, ignoring case. With domain "CORP" on machine "SRV1" and user "admin" the
            // result is "CORP\admin", while domain "srv1" gives just "admin".
            if ((domain != String.Empty) && (!String.Equals(domain, System.Environment.MachineName, StringComparison.OrdinalIgnoreCase)))
            {
                _domain_user = domain + "\\" + user;
            }
            else
            {
                _domain_user = user;
            }
        }

        public EvtLog(int event_id, int event_record_id, string app_name, string app_publisher, DateTime? log_time)
        {
            _event_id = event_id;
            _event_record_id = event_record_id;
            _app_name = app_name;
            _app_publisher = app_publisher;
            _log_time = log_time;
        }

        public EvtLog(int event_id, int event_record_id, string param1, string param2, string param3, string param4, string param5, DateTime? log_time)
        {
            _event_id = event_id;
            _event_record_id = event_record_id;
            _param1 = param1;
            _param2 = param2;
            _param3 = param3;
            _param4 = param4;
            _param5 = param5;
            _log_time = log_time;
        }

        // get & set methods

        public int event_id { get => _event_id; set => _event_id = value; }
        public int event_record_id { get => _event_record_id; set => _event_record_id = value; }
        public string source_ip { get => _source_ip; set => _source_ip = value; }
        public string domain { get => _domain; set => _domain = value; }
        public string user { get => _user; set => _user = value; }
        public int logon_type { get => _logon_type; set => _logon_type = value; }
        public string logon_process_name { get => _logon_process_name; set => _logon_process_name = value; }
        public DateTime? log_time { get => _log_time; set => _log_time = value; }
        public string workstation_name { get => _workstation_name; set => _workstation_name = value; }
        public string domain_user { get => _domain_user; set => _domain_user = value; }
        public string app_name { get => _app_name; set => _app_name = value; }
        public string app_publisher { get => _app_publisher; set => _app_publisher = value; }
        public string param1 { get => _param1; set => _param1 = value; }
        public string param2 { get => _param2; set => _param2 = value; }
        public string param3 { get => _param3; set => _param3 = value; }
        public string param4 { get => _param4; set => _param4 = value; }
        public string param5 { get => _param5; set => _param5 = value; }

        // print methods

        public void print_event()
        {
            // Only event IDs 1149, 21, 22, 4624, 4625, 56 and 261 print anything; any other ID
            // writes nothing to the trace.
            if ((_event_id == 1149) || (_event_id == 21) || (_event_id == 22))
            {
                Trace.WriteLine("Event ID: " + _event_id);
                Trace.WriteLine("Event Record ID: " + _event_record_id);
                Trace.WriteLine("Source IP: " + _source_ip);
                // Unlike domain_user, this line keeps the domain even when it equals the machine
                // name, and drops it only when the domain is empty.
                Trace.WriteLine("User: " + ((_domain.Length == 0) ? _user : _domain + "\\" + _user));
                Trace.WriteLine("Logged: " + _log_time);
                Trace.WriteLine("");
            }

            // 4624 and 4625 first get a one-line heading, then share the detailed block below.
            if (_event_id == 4624)
            {
                Trace.WriteLine("Successful logon");
            }

            if (_event_id == 4625)
            {
                Trace.WriteLine("Logon failed");
            }

            if ((_event_id == 4624) || (_event_id == 4625))
            {
                Trace.WriteLine("Event ID: " + _event_id);
                Trace.WriteLine("Event Record ID: " + _event_record_id);
                Trace.WriteLine("Source IP: " + _source_ip);
                Trace.WriteLine("User: " + ((_domain.Length == 0) ? _user : _domain + "\\" + _user));
                Trace.WriteLine("Logon Type: " + _logon_type);
                Trace.WriteLine("Logon Process Name: " + _logon_process_name);
                Trace.WriteLine("Workstation: " + _workstation_name);
                Trace.WriteLine("Logged: " + _log_time);
                Trace.WriteLine("");
            }

            if (_event_id == 56)
            {
                Trace.WriteLine("Event ID: " + _event_id);
                Trace.WriteLine("Event Record ID: " + _event_record_id);
                Trace.WriteLine("Source IP: " + _source_ip);
                Trace.WriteLine("Logged: " + _log_time);
                Trace.WriteLine("");
            }

            if (_event_id == 261)
            {
                Trace.WriteLine("Event ID: " + _event_id);
                Trace.WriteLine("Event Record ID: " + _event_record_id);
                Trace.WriteLine("Logged: " + _log_time);
                Trace.WriteLine("");
            }
        }

        // other methods

        public bool hasLocalHostIp()
        {
            // Only the exact IPv4 loopback text matches here; isSomeRemoteIp treats a wider set of
            // values as local.
            if (_source_ip == "127.0.0.1")
            {
                return true;
            }
            return false;
        }

        public bool isSomeRemoteIp()
        {
            // Besides IPv4 and IPv6 loopback, an empty source and "-" also count as not remote, so
            // records without a usable address are not reported as remote.
            List<string> local_ips = new List<string>() { "127.0.0.1", "::1", "", "-" };

            if (local_ips.Contains(_source_ip))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds seven values by position, so the target table must have matching columns in this
        /// order. log_time must be set, since reading Value on a null DateTime? throws
        /// InvalidOperationException.
        /// </summary>
        public void addRowMSWin(DataTable table)
        {
            table.Rows.Add(_event_id, _event_record_id, _source_ip, _domain, _user, _workstation_name, _log_time.Value);
        }

        /// <summary>
        /// Same rule as addRowMSWin but with nine values, adding logon type and process name
        /// between user and workstation.
        /// </summary>
        public void addRowSecur(DataTable table)
        {
            table.Rows.Add(_event_id, _event_record_id, _source_ip, _domain, _user, _logon_type, _logon_process_name, _workstation_name, _log_time.Value);
        }
    }
}
