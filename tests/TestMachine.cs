using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;

// windir, the registry, the working directory and Trace are the process's own: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServVulnCheck.Tests
{
    /// <summary>
    /// A Windows machine laid out by a test in a temporary folder: windir points at it until
    /// Dispose, which also removes the registry keys the test wrote.
    /// </summary>
    class TestMachine : IDisposable
    {
        public const string NS = "http://schemas.microsoft.com/win/2004/08/events/event";

        public readonly string root = Path.Combine(Path.GetTempPath(), "svc_" + Path.GetRandomFileName());
        public readonly string windir;
        private string old_windir = Environment.GetEnvironmentVariable("windir");
        private List<string> registry_keys = new List<string>();
        private int record_id = 1;

        public TestMachine()
        {
            windir = Path.Combine(root, "Windows");
            Directory.CreateDirectory(windir);
            Environment.SetEnvironmentVariable("windir", windir);
        }

        /// <summary>A file under windir; the path is written with '/'.</summary>
        public void file(string path, string content)
        {
            string full = Path.Combine(windir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, content);
        }

        /// <summary>System32\name.exe, an sh script that prints output as it stands.</summary>
        public void program(string name, string output)
        {
            file("System32/" + name + ".txt", output);
            file("System32/" + name + ".exe", "#!/bin/sh\ncat \"${0%.exe}.txt\"\n");
            Process.Start("chmod", "+x " + Path.Combine(windir, "System32", name + ".exe")).WaitForExit();
        }

        public void log(string name, params string[] events)
        {
            file("System32/winevt/Logs/" + name.Replace("/", "%4") + ".xml", "<Events>" + String.Concat(events) + "</Events>");
        }

        public void cimv2(string instances)
        {
            file("System32/wbem/cimv2.xml", "<cimv2>" + instances + "</cimv2>");
        }

        public RegistryKey key(string path)
        {
            registry_keys.Add(path);
            return Registry.LocalMachine.CreateSubKey(path);
        }

        public string evt(string provider, int id, DateTime time, string body)
        {
            return "<Event xmlns='" + NS + "'><System><Provider Name='" + provider + "'/><EventID>" + id + "</EventID>" +
                "<TimeCreated SystemTime='" + time.ToUniversalTime().ToString("o") + "'/><EventRecordID>" + record_id++ +
                "</EventRecordID><Computer>%COMPUTERNAME%</Computer></System>" + body + "</Event>";
        }

        /// <summary>A Security event with named Data elements, given as name, value pairs.</summary>
        public string security(int id, DateTime time, params string[] data)
        {
            string body = "";
            for (int i = 0; i < data.Length; i += 2)
            {
                body += "<Data Name='" + data[i] + "'>" + data[i + 1] + "</Data>";
            }
            return evt("Microsoft-Windows-Security-Auditing", id, time, "<EventData>" + body + "</EventData>");
        }

        public string logon(int id, DateTime time, string user, string domain, int type, string ip, string workstation = "WS1")
        {
            return security(id, time, "TargetUserName", user, "TargetDomainName", domain, "LogonType", type.ToString(),
                "LogonProcessName", "NtLmSsp", "WorkstationName", workstation, "IpAddress", ip);
        }

        /// <summary>
        /// The program run as a user runs it, in the machine's folder, with the user profiles in its
        /// Users folder; gives the zip it leaves there.
        /// </summary>
        public ZipArchive runProgram()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\"");
            start.UseShellExecute = false;
            start.WorkingDirectory = root;
            start.EnvironmentVariables["HOME"] = Path.Combine(root, "Users", "root");
            Process.Start(start).WaitForExit();
            return ZipFile.OpenRead(Path.Combine(root, "ServVulnCheck_out.zip"));
        }

        public static DataSet tables(ZipArchive zip)
        {
            DataSet tables = new DataSet();
            tables.ReadXml(zip.GetEntry("tables.xml").Open());
            return tables;
        }

        /// <summary>Each row as its values joined with '|': the columns named, or all.</summary>
        public static string[] rows(DataTable table, params string[] columns)
        {
            return table.Rows.Cast<DataRow>().Select(r => String.Join("|", columns.Length == 0 ? r.ItemArray : columns.Select(c => r[c]))).ToArray();
        }

        /// <summary>A time as tables.xml writes it.</summary>
        public static string xml(DateTime time)
        {
            return XmlConvert.ToString(time, XmlDateTimeSerializationMode.Local);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("windir", old_windir);
            foreach (string path in registry_keys)
            {
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
            Directory.Delete(root, true);
        }
    }
}
