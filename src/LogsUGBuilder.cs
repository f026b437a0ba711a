/*
 * Collects account and group records from the Security log. It keeps IDs 4720 and 4731, which
 * UsersDataCollector later reads as user and group creations. For each kept record it takes
 * TargetUserName and TargetDomainName from the Data elements. It then adds an EvtLog carrying the
 * record ID and creation time. The read loop and error handling match the Terminal Services
 * builders, and a failure partway leaves earlier entries in the list.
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
    class LogsUGBuilder : EvtLogLstBuilder
    {
        public LogsUGBuilder()
        {
            System.Diagnostics.Trace.WriteLine("LogsUGBuilder Object Created");
        }

       
        /// <summary>
        /// Reading the Security log needs elevated rights; without them the list stays empty and
        /// the user is told so.
        /// </summary>
        public override void buildList()
        {
            EventLogQuery eventsQuery = new EventLogQuery("Security", PathType.LogName);
            // One document is reused; each LoadXml replaces the previous record.
            XmlDocument doc = new XmlDocument();

            try
            {
                //The reading itself
                using (EventLogReader logReader = new EventLogReader(eventsQuery))

                for (EventRecord eventNext = logReader.ReadEvent(); eventNext != null; eventNext = logReader.ReadEvent())
                using (eventNext)
                {
                    if (eventNext.Id == 4720 || eventNext.Id == 4731)
                    {
                        doc.LoadXml(eventNext.ToXml());
                        // These defaults mean a record lacking either Data field still produces an
                        // entry, with an empty name or domain.
                        string user_name = "";
                        string domain_name = "";
                        // Every Data element is scanned, so if a name appears twice the later
                        // value wins. A Data element without a Name attribute throws here and ends
                        // the whole read through the general catch.
                        foreach (XmlNode node in doc.GetElementsByTagName("Data"))
                        {
                            if (node.Attributes["Name"].Value == "TargetUserName")
                            {
                                user_name = node.InnerXml;
                            }

                            if (node.Attributes["Name"].Value == "TargetDomainName")
                            {
                                domain_name = node.InnerXml;
                            }
                        }

                       
                        // The domain goes fourth and the user name fifth. Unlike the Terminal
                        // Services builders, this leaves the address and computer slots empty.
                        // Example: EventRecordID "731" with TargetUserName "bob" gives an entry
                        // with record 731 and user slot "bob".
                        _evtLogs.Add(new EvtLog(eventNext.Id, Int32.Parse(doc.GetElementsByTagName("EventRecordID")[0].InnerXml), "", domain_name, user_name, 0, "", "", eventNext.TimeCreated));
                    }

                }
            }
            catch (EventLogNotFoundException e)
            {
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
                System.Diagnostics.Trace.WriteLine("EXCEPTION: " + x.StackTrace);
            }

            System.Diagnostics.Trace.WriteLine("buildList");
        }
    }
}
