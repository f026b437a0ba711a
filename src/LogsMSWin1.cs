/*
 * Reads the Microsoft-Windows-TerminalServices-LocalSessionManager/Operational log and turns each
 * record with ID 21 into an EvtLog appended to the inherited _evtLogs list. Each EvtLog is filled
 * from the record's rendered XML. Records are read one at a time, and each is disposed when its
 * loop pass ends. Errors while opening or reading the log are reported to the console and to the
 * trace. Entries added before a failure stay in the list.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Timers;
using System.Security.Principal;
using System.Management;
using System.Xml;
using System.Net.Sockets;
using System.Management.Instrumentation;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;

namespace ServVulnCheck
{
    class LogsMSWin1 : EvtLogLstBuilder
    {
        public LogsMSWin1()
        {
            System.Diagnostics.Trace.WriteLine("LogsMSWin1 Object Created");
        }

        public override void buildList()
        {
            EventLogQuery eventsQuery = new EventLogQuery("Microsoft-Windows-TerminalServices-LocalSessionManager/Operational", PathType.LogName);

            // One XmlDocument serves every record; each LoadXml call replaces the previous
            // record's content.
            XmlDocument doc = new XmlDocument();
            try
            {
                //The reading itself
                using (EventLogReader logReader = new EventLogReader(eventsQuery))
                
                for (EventRecord eventNext = logReader.ReadEvent(); eventNext != null; eventNext = logReader.ReadEvent())
                using (eventNext)
                {
                    if (eventNext.Id == 21)
                    {
                        doc.LoadXml(eventNext.ToXml());
                        // The User element is split on the backslash. Part 0 is passed fourth and
                        // part 1 fifth, the same slots LogsUGBuilder fills with the domain and the
                        // user name.
                        string[] acc_name = doc.GetElementsByTagName("User")[0].InnerXml.Split('\\');

                        _evtLogs.Add(new EvtLog(eventNext.Id, Int32.Parse(doc.GetElementsByTagName("EventRecordID")[0].InnerXml), doc.GetElementsByTagName("Address")[0].InnerXml, acc_name[0], acc_name[1], 0, "", doc.GetElementsByTagName("Computer")[0].InnerXml, eventNext.TimeCreated));
                    }
                }
            }
            catch (EventLogNotFoundException e)
            {
                // EventLogNotFoundException derives from EventLogException, so its catch has to
                // come before that one. This case returns early and skips the final trace line.
                Console.WriteLine("Could not find the external log to query! " + e.Message);
                System.Diagnostics.Trace.WriteLine("Could not find the external log to query! " + e.Message);
                return;
            }
            catch (UnauthorizedAccessException)
            {
                Console.WriteLine("Please run the program as Administrator.");
                System.Diagnostics.Trace.WriteLine("Please run the program as Administrator.");
            }
            catch (EventLogException)
            {
                Console.WriteLine("An unexpected problem has occurred. Please run the program again.");
                System.Diagnostics.Trace.WriteLine("An unexpected problem has occurred. Please run the program again.");
            }
           
            catch (Exception x)
            {
                // Anything else is traced with its stack trace only and is not shown on the
                // console, and the method then falls through to the final trace line.
                System.Diagnostics.Trace.WriteLine("EXCEPTION: " + x.StackTrace);
            }

            System.Diagnostics.Trace.WriteLine("buildList");
        }


    }
}
