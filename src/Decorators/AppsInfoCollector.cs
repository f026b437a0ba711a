using System;
using System.Data;
using System.Diagnostics;
using Microsoft.Win32;
using ServVulnCheck.EvtLogBuilders;

namespace ServVulnCheck.Decorators
{
    /// <summary>
    /// Decorator adding the "InstalledApps" table from the registry's Uninstall keys and the
    /// "AppsEvents" table from the MsiInstaller removal and reconfiguration events.
    /// </summary>
    class AppsInfoCollector : ResultObjectDecor
    {
        // The second key holds the 32-bit applications of a 64-bit Windows.
        private String[] uninstall_keys = new String[] {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" };

        public AppsInfoCollector(ResultObject resultToBeDecorated) : base(resultToBeDecorated) { }

        public override DataSet getResultDataSet()
        {
            DataSet dataSet = base.getResultDataSet();
            printLog();

            // Each table has its own try, so one failing source leaves the other table in.
            try
            {
                dataSet.Tables.Add(getInstalledApps());
            }
            catch (Exception e)
            {
                Trace.WriteLine("ERROR: AppsInfoCollector: getInstalledApps\n" + e.StackTrace);
            }

            try
            {
                dataSet.Tables.Add(getAppsEvents());
            }
            catch (Exception e)
            {
                Trace.WriteLine("ERROR: AppsInfoCollector: getAppsEvents\n" + e.StackTrace);
            }

            return dataSet;
        }

        private DataTable getInstalledApps()
        {
            DataTable appsTable = new DataTable("InstalledApps");
            appsTable.Columns.Add("name", typeof(String));
            appsTable.Columns.Add("version", typeof(String));
            appsTable.Columns.Add("publisher", typeof(String));
            appsTable.Columns.Add("install_date", typeof(String));

            foreach (String uninstall_key in uninstall_keys)
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(uninstall_key);
                // A 32-bit Windows has no WOW6432Node key.
                if (key == null)
                {
                    continue;
                }

                foreach (String app_key_name in key.GetSubKeyNames())
                {
                    RegistryKey app_key = key.OpenSubKey(app_key_name);
                    // Entries without a DisplayName are updates and components, not applications.
                    if (app_key.GetValue("DisplayName") != null)
                    {
                        appsTable.Rows.Add(app_key.GetValue("DisplayName"), app_key.GetValue("DisplayVersion"),
                            app_key.GetValue("Publisher"), app_key.GetValue("InstallDate"));
                    }
                    app_key.Close();
                }
                key.Close();
            }

            return appsTable;
        }

        private DataTable getAppsEvents()
        {
            DataTable eventsTable = new DataTable("AppsEvents");
            eventsTable.Columns.Add("event_id", typeof(int));
            eventsTable.Columns.Add("app_name", typeof(String));
            eventsTable.Columns.Add("app_publisher", typeof(String));
            eventsTable.Columns.Add("log_time", typeof(DateTime));

            // 1034 is a removal and 1035 a reconfiguration, read from the Application log.
            LogRetriever lr = new LogRetriever();
            lr.evtLogBuilder = new LogsApplBuilder();
            lr.constructLogList();
            foreach (EvtLog evtLog in lr.getEvtLogLst())
            {
                eventsTable.Rows.Add(evtLog.event_id, evtLog.app_name, evtLog.app_publisher, evtLog.log_time);
            }

            return eventsTable;
        }

        private void printLog()
        {
            Trace.WriteLine("collectingInstalledApps");
            Console.WriteLine("Collecting installed applications...");
        }

        public override String getDescription()
        {
            return base.getDescription() + ", AppsInfoCollector";
        }
    }
}
