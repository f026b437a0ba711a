/*
 * A decorator that adds a "Netstat" table to the data set built by the wrapped result object.
 * runNetstat runs netstat.exe from %windir%\System32 and captures its text output. parseNetstat
 * folds each multi-line entry into one row of protocol, local and remote address and port, state
 * and process name. splitIpPort separates each address from its port. If parsing throws, the data
 * set is returned without the table.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace ServVulnCheck
{
    
    class Netstat : ResultObjectDecor
    {
        public Netstat(ResultObject resultToBeDecorated) : base(resultToBeDecorated) { }
        
        public override System.Data.DataSet getResultDataSet()
        {
            // Calling the base first means this table is appended after whatever the wrapped
            // objects already collected.
            DataSet dataSet = base.getResultDataSet();
            System.Diagnostics.Trace.WriteLine("Netstat");
            System.Console.WriteLine("Running Netstat...");
            
            //The original result of netstat is a string
            String original_netstat = runNetstat();
            //We need to parse it to get a DataTable
            DataTable parsed_netstat = null;
            // Only parsing is guarded; an exception from runNetstat, such as a failure to start
            // the process, reaches the caller.
            try
            {
                parsed_netstat = parseNetstat(original_netstat);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: netstat: parseNetstat\n" + e.StackTrace);
            }
            
            if (parsed_netstat != null)
            {
                dataSet.Tables.Add(parsed_netstat);
            }

            return (dataSet);
        }

        /*
        * Runs System netstat. Returns the result
        */
        private string runNetstat()
        {
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // -n keeps addresses numeric, -a includes listening ports, and -b adds the owning
            // executable on extra lines that parseNetstat joins into process_name.
            startInfo.Arguments = "-n -b -a";
            startInfo.FileName = System.Environment.GetEnvironmentVariable("windir") + @"\System32\netstat.exe";
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            process.StartInfo = startInfo;
            process.Start();
            StreamReader outputStream = process.StandardOutput;
            StreamReader errorStream = process.StandardError;
            // Standard output is drained before WaitForExit, so the child cannot stall on a full
            // output pipe.
            String output = outputStream.ReadToEnd();
            process.WaitForExit();
            //error
            int exitCode = process.ExitCode;
            // On a nonzero exit code, the error text is returned in place of the output and parsed
            // the same way. Its lines carry no TCP or UDP token, so they add no rows.
            if (exitCode != 0)
            {
                String error = errorStream.ReadToEnd();
                System.Diagnostics.Trace.WriteLine("ERROR: netstat: " + error + output);
                process.Dispose();
                return error;
            }

            process.Dispose();
            return output;
        }

        /*
        * Parses a raw output of netstat. Returns it in a DataTable form
        */
        private DataTable parseNetstat(string output)
        {
            DataTable outputTable = new DataTable("Netstat");
            outputTable.Columns.Add("protocol", typeof(String));
            outputTable.Columns.Add("local_ip", typeof(String));
            outputTable.Columns.Add("local_port", typeof(String));
            outputTable.Columns.Add("remote_ip", typeof(String));
            outputTable.Columns.Add("remote_port", typeof(String));
            outputTable.Columns.Add("state", typeof(String));
            outputTable.Columns.Add("process_name", typeof(String));
            

            // Netstat ends its lines with CRLF, so each element holds one output line.
            string[] outputLines = Regex.Split(output, "\r\n");

            //Temporary variables
            String local_ip = "";
            String remote_ip = "";
            String local_port = "";
            String remote_port = "";
            String protocol = "";
            String state = "";
            String process_name = "";
            // Despite its name, this flag is true while one entry's fields are held but not yet
            // written. The row is written when the next entry line arrives, or after the loop
            // ends.
            bool first_line_of_entry = false;

            
            foreach (String line in outputLines)
            {
                
                String[] parts = Regex.Split(line, @"\s+");
                //First line of entry. Start protocol, local and remote ips and ports, and state
                if (parts.Length >= 4 && (parts[1].Equals("UDP") || parts[1].Equals("TCP")))
                {
                    //Write details of previous entry in the DataTable
                    if (first_line_of_entry)
                    {
                        outputTable.Rows.Add(protocol, local_ip, local_port, remote_ip, remote_port, state, process_name);
                        first_line_of_entry = false;
                    }
                    protocol = parts[1];
                    String[] ip_ports = splitIpPort(parts[2]);
                    local_ip = ip_ports[0];
                    local_port = ip_ports[1];
                    ip_ports = splitIpPort(parts[3]);
                    remote_ip = ip_ports[0];
                    remote_port = ip_ports[1];
                    state = "";
                    if (parts.Length > 4) //UDP entries carry no state
                    {
                        state = parts[4];
                    }
                    //Could be cleaner
                    process_name = "";
                    //Finally, mark this entry as written
                    first_line_of_entry = true;
                }
                //Second line of entry. Given only to get name of executable
                else if (parts.Length > 1 & first_line_of_entry)
                {
                    // Blank lines split into one part and fail the length test above. Header text
                    // before the first entry fails the flag test. Lines containing "Can not" are
                    // dropped so they never join the name.
                    if (line.Contains("Can not"))
                    {
                        continue;
                    }
                    // Successive lines are joined with a space. For example, the lines " RpcSs"
                    // and " [svchost.exe]" yield "RpcSs [svchost.exe]".
                    if (process_name.Equals("")) { process_name = line.Trim(); }
                    else { process_name = process_name + " " + line.Trim(); } //In case the name contains space
                    
                }
                //Not a valid entry, just skip it
                else
                {
                    continue;
                }
            }

            //Handles the very last entry
            if (first_line_of_entry)
            {
                outputTable.Rows.Add(protocol, local_ip, local_port, remote_ip, remote_port, state, process_name);
                first_line_of_entry = false;
            }

            return outputTable;
        }

        /*
        * Splitting "10.0.0.0:9606" and "[::]:0" into "10.0.0.0/[::]" and "9606/0"
        * More cases are required. These are just our tested cases
        */
        private string[] splitIpPort(string ip_port)
        {
            // Only the last piece is taken as the port, and the address is everything before the
            // last colon. For "[::]:0", splitting gives ["[", "", "]", "0"], so port is "0" and ip
            // is Substring(0, 6 - 2) = "[::]". For "*:*", both ip and port are "*".
            String[] temp = Regex.Split(ip_port, ":");
            String port = "";
            if (temp.Length > 1)
            {
                port = temp[temp.Length - 1];
            }

            String ip = "";
            ip = ip_port.Substring(0, ip_port.Length - (port.Length + 1));

            return new String[] { ip, port};            
        }
    }
}
