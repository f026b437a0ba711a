/*
 * Scans the whole Application event log from its first record and turns each event with ID 1034 or
 * 1035 from the MsiInstaller provider into an application-shaped EvtLog, added to the inherited
 * _evtLogs list. Each matching record's XML is loaded into one shared XmlDocument, replaced on
 * every match, to read the record ID and the first and fifth Data elements as name and publisher.
 * Read or access errors are reported to the console and trace, and records added before the error
 * stay in the list.
 */
using System;

using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Xml;

namespace ServVulnCheck.EvtLogBuilders
{
    class LogsApplBuilder : EvtLogLstBuilder
    {
        public LogsApplBuilder()
        {
            Trace.WriteLine("LogsApplBuilder Object Created");
        }

        public override void buildList()
        {
            EventLogQuery logQuery = new EventLogQuery("Application", System.Diagnostics.Eventing.Reader.PathType.LogName);
            XmlDocument eventsXML = new XmlDocument();

            try
            {
                using (EventLogReader logReader = new EventLogReader(logQuery))
                for (EventRecord evt = logReader.ReadEvent(); evt != null; evt = logReader.ReadEvent())
                using (evt)
                {
                    if (((evt.Id == 1034) || (evt.Id == 1035)) && (evt.ProviderName == "MsiInstaller"))
                    {
                        eventsXML.LoadXml(evt.ToXml());
                        _evtLogs.Add(
                            new EvtLog(
                                evt.Id,
                                int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                eventsXML.GetElementsByTagName("Data")[0].InnerXml,
                                eventsXML.GetElementsByTagName("Data")[4].InnerXml,
                                evt.TimeCreated
                            )
                        );
                    }
                }
            }
            catch (EventLogNotFoundException eventLogNotFoundException)
            {
                Console.WriteLine("Could not find the external log to query! " + eventLogNotFoundException.Message);
                Trace.WriteLine("Could not find the external log to query! " + eventLogNotFoundException.Message);
                // This path returns before the final trace line; the other handlers fall through
                // to it.
                return;
            }
            catch (UnauthorizedAccessException)
            {
                Console.WriteLine("Please run the program as Administrator.");
                Trace.WriteLine("Please run the program as Administrator.");
            }
            catch (EventLogException)
            {
                Console.WriteLine("An unexpected problem has occurred. Please run the program again.");
                Trace.WriteLine("An unexpected problem has occurred. Please run the program again.");
            }
            catch (Exception e)
            {
                Trace.WriteLine("EXCEPTION: " + e.StackTrace);
            }
            Trace.WriteLine("buildList");
        }
    }
}
