/*
 * Reads the Microsoft-Windows-TerminalServices-RemoteConnectionManager/Operational log and keeps
 * only records with ID 1149. For each one it builds an EvtLog from the Param1 to Param3,
 * EventRecordID and Computer elements of the record's XML. The read loop, the disposal of each
 * record and the error handling match LogsMSWin1.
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
    class LogsMSWin2 : EvtLogLstBuilder
    {
        public LogsMSWin2()
        {
            System.Diagnostics.Trace.WriteLine("LogsMSWin2 Object Created");
        }

        public override void buildList()
        {
            EventLogQuery eventsQuery = new EventLogQuery("Microsoft-Windows-TerminalServices-RemoteConnectionManager/Operational", PathType.LogName);
            // Reused for every record; each LoadXml replaces the previous content.
            XmlDocument doc = new XmlDocument();
           
            try
            {
                using (EventLogReader logReader = new EventLogReader(eventsQuery))

                for (EventRecord eventNext = logReader.ReadEvent(); eventNext != null; eventNext = logReader.ReadEvent())
                using (eventNext)
                {
                    if (eventNext.Id == 1149)
                    {
                        doc.LoadXml(eventNext.ToXml());
                        // GetElementsByTagName searches the whole XML, and [0] takes the first
                        // match. Param3 goes third, Param2 fourth and Param1 fifth, followed by 0
                        // and an empty string. For example, EventRecordID text "5012" is parsed to
                        // 5012.
                        _evtLogs.Add(new EvtLog(eventNext.Id, Int32.Parse(doc.GetElementsByTagName("EventRecordID")[0].InnerXml), doc.GetElementsByTagName("Param3")[0].InnerXml, doc.GetElementsByTagName("Param2")[0].InnerXml, doc.GetElementsByTagName("Param1")[0].InnerXml, 0, "", doc.GetElementsByTagName("Computer")[0].InnerXml, eventNext.TimeCreated));
                    }
                    

                }
              
            }
            catch (EventLogNotFoundException e)
            {
                // Must stay ahead of the EventLogException catch, because it is the more specific
                // type. This path returns without writing the final trace line.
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
                // Only the stack trace is recorded, with nothing on the console. Records added
                // before the failure remain in _evtLogs.
                System.Diagnostics.Trace.WriteLine("EXCEPTION: " + x.StackTrace);
            }

            System.Diagnostics.Trace.WriteLine("buildList");
        }
    }
}
