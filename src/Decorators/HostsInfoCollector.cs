using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace ServVulnCheck.Decorators
{
    /// <summary>
    /// Decorator that reads the Windows hosts file and adds a "Hosts" table to the wrapped
    /// result's DataSet.
    /// </summary>
    class HostsInfoCollector : ResultObjectDecor
    {
        public HostsInfoCollector(ResultObject resultToBeDecorated) : base(resultToBeDecorated) { }

        public override DataSet getResultDataSet()
        {
            DataSet dataSet = base.getResultDataSet();
            printLog();
            try
            {
                // A missing or unreadable hosts file is only traced, and the table is left out.
                dataSet.Tables.Add(parseHosts(File.ReadAllLines(System.Environment.GetEnvironmentVariable("windir") + @"\System32\drivers\etc\hosts")));
            }
            catch (Exception e)
            {
                Trace.WriteLine("ERROR: HostsInfoCollector\n" + e.StackTrace);
            }

            return dataSet;
        }

        /*
        * One row for each host name of a line: "127.0.0.1 localhost loopback" gives two rows
        */
        private DataTable parseHosts(string[] lines)
        {
            DataTable hostsTable = new DataTable("Hosts");
            hostsTable.Columns.Add("ip_addr", typeof(String));
            hostsTable.Columns.Add("hostname", typeof(String));

            foreach (String line in lines)
            {
                // Everything after '#' is a comment, so comment lines end up blank and are skipped.
                String entry = line.Split('#')[0].Trim();
                if (entry.Length == 0)
                {
                    continue;
                }

                String[] parts = Regex.Split(entry, @"\s+");
                for (int i = 1; i < parts.Length; i++)
                {
                    hostsTable.Rows.Add(parts[0], parts[i]);
                }
            }

            return hostsTable;
        }

        private void printLog()
        {
            Trace.WriteLine("collectingHostsInfo");
            Console.WriteLine("Collecting hosts file entries...");
        }

        public override String getDescription()
        {
            return base.getDescription() + ", HostsInfoCollector";
        }
    }
}
