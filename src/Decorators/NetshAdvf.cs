using System;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace ServVulnCheck.Decorators
{
    /// <summary>
    /// Decorator that runs "netsh advfirewall show allprofiles" and adds a "Firewall" table of
    /// each profile's settings to the wrapped result's DataSet.
    /// </summary>
    class NetshAdvf : ResultObjectDecor
    {
        public NetshAdvf(ResultObject resultToBeDecorated) : base(resultToBeDecorated) { }

        public override DataSet getResultDataSet()
        {
            DataSet dataSet = base.getResultDataSet();
            printLog();
            try
            {
                dataSet.Tables.Add(parseNetsh(runNetsh()));
            }
            catch (Exception e)
            {
                Trace.WriteLine("ERROR: NetshAdvf\n" + e.StackTrace);
            }

            return dataSet;
        }

        /*
        * Runs System netsh. Returns the result
        */
        private string runNetsh()
        {
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.Arguments = "advfirewall show allprofiles";
            // Full path under windir, as for netstat.
            startInfo.FileName = System.Environment.GetEnvironmentVariable("windir") + @"\System32\netsh.exe";
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            process.StartInfo = startInfo;
            process.Start();
            String output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                Trace.WriteLine("ERROR: netsh: " + process.StandardError.ReadToEnd() + output);
            }
            process.Dispose();

            return output;
        }

        /*
        * Parses "Domain Profile Settings:" headers and the "Name   Value" lines below them
        */
        private DataTable parseNetsh(string output)
        {
            DataTable firewallTable = new DataTable("Firewall");
            firewallTable.Columns.Add("profile", typeof(String));
            firewallTable.Columns.Add("setting", typeof(String));
            firewallTable.Columns.Add("value", typeof(String));

            String profile = null;
            foreach (String line in Regex.Split(output, "\r?\n"))
            {
                Match header = Regex.Match(line, @"^(\w+) Profile Settings:");
                // Name and value are parted by two or more spaces; a name may hold one space,
                // as in "Firewall Policy". Sub-headers such as "Logging:" and the dashed line
                // have no value and are skipped.
                Match setting = Regex.Match(line.Trim(), @"^(.+?)\s{2,}(.+)$");
                if (header.Success)
                {
                    profile = header.Groups[1].Value;
                }
                else if (profile != null && setting.Success)
                {
                    firewallTable.Rows.Add(profile, setting.Groups[1].Value, setting.Groups[2].Value);
                }
            }

            return firewallTable;
        }

        private void printLog()
        {
            Trace.WriteLine("collectingFirewallSettings");
            Console.WriteLine("Collecting Windows Firewall settings...");
        }

        public override String getDescription()
        {
            return base.getDescription() + ", NetshAdvf";
        }
    }
}
