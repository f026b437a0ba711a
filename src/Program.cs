/*
 * Runs one full collection pass on a Windows server and packs the results into a ZIP file in the
 * working directory. It requires administrator rights, prepares an empty work folder under the
 * machine-level TEMP path, and routes Trace output to a timestamped log file there. It stops early
 * only if the remote version check reports a newer release. It then gathers event-log lists
 * through one LogRetriever whose builder is swapped between runs, and builds the system and
 * login-audit tables through a chain of ResultObject decorators. Finally it adds three event
 * tables, writes everything as XML, closes the trace file, zips the folder and deletes it.
 */
using System;
using System.IO;
using System.Data;

using System.Diagnostics;

using System.Net;

using System.Security.AccessControl;
using System.Security.Principal;

using System.IO.Compression;

// URL: https://stackoverflow.com/a/23749011
using System.Diagnostics.Eventing.Reader;

using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

using ServVulnCheck.Decorators;

namespace ServVulnCheck
    {
    class Program
    {

        static void Main(string[] args)
            {
            const string current_version = "1.3.0";
            string pgrm_banner = String.Format("Server Vulnerability Checker v{0} Copyright (c) Vendor Ltd. 2017-2018", current_version);
            Console.WriteLine(pgrm_banner + "\n");

            // check if ran as administrator
            if (!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                Console.WriteLine("Please run the program as Administrator.");
                return;
                }

            // Creating and opening log file
            string systemTemp = System.Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
            string logFolder = systemTemp + "\\ServVulnCheck_out";
            string dumpFile = "ServVulnCheck_out.zip";

            // Making sure that the log folder is empty
            if (System.IO.Directory.Exists(logFolder))
                {
                // clearFolder empties the folder but keeps it, so the following CreateDirectory
                // finds it already present and changes nothing.
                clearFolder(logFolder);
                Directory.CreateDirectory(logFolder);

                }
            else
                {
                Directory.CreateDirectory(logFolder);
                }

            // Making sure that there is no old zipped output file
            if (File.Exists(dumpFile))
                {
                File.Delete(dumpFile);
                }

            // The timestamp pattern yields names of the form log_yyyy_MM_dd_HH-mm-ss.ii from the
            // current local time.
            string outputFile = logFolder + "\\log_" + DateTime.Now.ToString("yyyy_MM_dd_HH-mm-ss") + ".ii";
            Trace.Listeners.Add(new TextWriterTraceListener(outputFile));
            // AutoFlush writes each trace line straight to the file, so the log holds everything
            // written before any crash.
            Trace.AutoFlush = true;
            Trace.WriteLine(pgrm_banner);

            // Check if the program is newest version
            VersionChecker versionChecker = new VersionChecker(current_version);
            // Any failure of the version check, including a parse error on the downloaded text, is
            // only logged and the run continues. thisIsOldVersion also returns false when the
            // download request fails with a WebException.
            try
                {
                Console.WriteLine("Checking for new version...");
                if (versionChecker.thisIsOldVersion())
                    {
                    Console.WriteLine("You are using an old version of this application. Please download and run the newest version: ftp://ftp.vendor.example/samples/svchecker/ServVulnCheck.exe\n");
                    Trace.WriteLine("You are using an old version of this application. Please download and run the newest version: ftp://ftp.vendor.example/samples/svchecker/ServVulnCheck.exe");
                    Console.WriteLine("Press any key to quit...");
                    Console.ReadKey();
                    return;
                    }
                }
            catch (WebException e)
                {
                Trace.WriteLine("WEBEXCEPTION: VersionChecker: " + e.StackTrace);
                Trace.WriteLine("Message: " + e.Message);
                }
            catch (Exception e)
                {
                Trace.WriteLine("EXCEPTION: VersionChecker: " + e.StackTrace);
                Trace.WriteLine("Message: " + e.Message);
                }


            // Collecting data
            LogRetriever logRetriever = new LogRetriever();

            // Each decorator wraps the next one, down to ConcreteResultObject, and calling
            // getResultDataSet on the outer object runs the whole chain. WinUpdatesSearcher, for
            // example, asks its wrapped object first and then adds its own tables.
            LoginAuditLogsDirector loginAuditLogsDirector
                = new LoginAuditLogsDirector(
                    new ServVulnCheck.Decorators.NetshAdvf(       // Collecting Windows Firewall settings
                        new ServVulnCheck.Decorators.AppsInfoCollector(     // Collecting installed applications
                            new ServVulnCheck.Decorators.HostsInfoCollector(    // Collecting data from Windows' Hosts file
                                new WinUpdatesSearcher(         // Collecting and parsing Windows update installation history
                                    new Netstat(                // Collecting Netstat output
                                        new SharesCollector(    // Collecting information about shares
                                            new UsersDataCollector(     // Collecting user accounts
                                                new SystemInfoCollector(    // Collecting more basic system information
                                                    new ConcreteResultObject())))))))));

            // One retriever is reused: each assignment replaces the builder, and constructLogList
            // must run before getEvtLogLst to fetch the list for the current builder.
            logRetriever.evtLogBuilder = new Logs261Builder(); // 261
            logRetriever.constructLogList();
            List<EvtLog> logs261List = logRetriever.getEvtLogLst();

            logRetriever.evtLogBuilder = new Logs462xBuilder(); // 4624 x 4625
            logRetriever.constructLogList();
            List<EvtLog> loginAuditList = logRetriever.getEvtLogLst();

            logRetriever.evtLogBuilder = new LogsMSWin1(); // MSWin1
            logRetriever.constructLogList();
            List<EvtLog> mswin1List = logRetriever.getEvtLogLst();

            logRetriever.evtLogBuilder = new LogsMSWin2(); // MSWin2
            logRetriever.constructLogList();
            List<EvtLog> mswin2List = logRetriever.getEvtLogLst();

            // Defining structure of DataTables
            loginAuditLogsDirector.loginAuditBuilder = new ComplexLoginAuditBuilder(logs261List, loginAuditList, 5, 300);
            loginAuditLogsDirector.constructLoginAudit();
            ResultObject resultObject = loginAuditLogsDirector.getLoginAudit();


            DataTable security_logs = new DataTable("security_logs");
            DataTable terminalservices_localsessionmanager = new DataTable("terminalservices_localsessionmanager");
            DataTable terminalservices_remoteconnectionmanager = new DataTable("terminalservices_remoteconnectionmanager");

            // Adding the ("name of the table/path in XML" , "datatype" )
            security_logs.Columns.Add("event_id", typeof(int));
            security_logs.Columns.Add("event_record_id", typeof(int));
            security_logs.Columns.Add("source_ip", typeof(string));
            security_logs.Columns.Add("domain", typeof(string));
            security_logs.Columns.Add("user", typeof(string));
            security_logs.Columns.Add("logon_type", typeof(int));
            security_logs.Columns.Add("logon_process_name", typeof(string));
            security_logs.Columns.Add("workstation_name", typeof(string));
            security_logs.Columns.Add("log_time", typeof(DateTime));

            terminalservices_localsessionmanager.Columns.Add("event_id", typeof(int));
            terminalservices_localsessionmanager.Columns.Add("event_record_id", typeof(int));
            terminalservices_localsessionmanager.Columns.Add("source_ip", typeof(string));
            terminalservices_localsessionmanager.Columns.Add("domain", typeof(string));
            terminalservices_localsessionmanager.Columns.Add("user", typeof(string));
            terminalservices_localsessionmanager.Columns.Add("workstation_name", typeof(string));
            terminalservices_localsessionmanager.Columns.Add("log_time", typeof(DateTime));

            terminalservices_remoteconnectionmanager.Columns.Add("event_id", typeof(int));
            terminalservices_remoteconnectionmanager.Columns.Add("event_record_id", typeof(int));
            terminalservices_remoteconnectionmanager.Columns.Add("source_ip", typeof(string));
            terminalservices_remoteconnectionmanager.Columns.Add("domain", typeof(string));
            terminalservices_remoteconnectionmanager.Columns.Add("user", typeof(string));
            terminalservices_remoteconnectionmanager.Columns.Add("workstation_name", typeof(string));
            terminalservices_remoteconnectionmanager.Columns.Add("log_time", typeof(DateTime));



            // Adding each log in list to data table security_logs
            foreach (EvtLog evtLog in loginAuditList)
                {
                evtLog.addRowSecur(security_logs);
                }

            // Adding each log in the list to data table terminalservices-localsessionmanager
            foreach (EvtLog evtLog in mswin1List)
                {
                evtLog.addRowMSWin(terminalservices_localsessionmanager);
                }

            // Adding each log in the list to data table terminalservices-remoteconnectionmanager
            foreach (EvtLog evtLog in mswin2List)
                {
                evtLog.addRowMSWin(terminalservices_remoteconnectionmanager);
                }


            // Setting destination to save XML file
            DataSet resulted_tables = resultObject.getResultDataSet();

            resulted_tables.Tables.Add(security_logs);
            resulted_tables.Tables.Add(terminalservices_localsessionmanager);
            resulted_tables.Tables.Add(terminalservices_remoteconnectionmanager);

            // Saving XML file
            Console.WriteLine("Dumping data to XML...");
            resulted_tables.WriteXml(logFolder + "\\tables.xml");

            // Closing log file and creating output file
            Trace.Flush();
            Trace.Close();

            Console.WriteLine("Creating ZIP file...");
            // The relative dumpFile name puts the archive in the current working directory,
            // outside the folder being zipped.
            ZipFile.CreateFromDirectory(logFolder, dumpFile);

            Console.WriteLine("Done.");
            Directory.Delete(logFolder, true);
        }

        /// <summary>
        /// Deletes every file and every subfolder inside folderName, depth first, but leaves
        /// folderName itself in place. Each subfolder is emptied by the recursive call before
        /// Delete, which requires an empty directory.
        /// </summary>
        private static void clearFolder(string folderName)
            {
            DirectoryInfo dir = new DirectoryInfo(folderName);

            foreach (FileInfo fi in dir.GetFiles())
                {
                fi.Delete();
                }

            foreach (DirectoryInfo di in dir.GetDirectories())
                {
                clearFolder(di.FullName);
                di.Delete();
                }
            }
    }
}
