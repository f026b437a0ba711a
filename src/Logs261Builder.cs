/*
 * Reads the remote connection manager operational log and keeps each 261 record as an EvtLog with
 * its event id, record id and creation time; every other field is empty or zero. A missing log
 * prints a message and returns. Any other exception is traced, and the records read before it stay
 * in the list.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Xml;
using System.Diagnostics;

namespace ServVulnCheck
{
    class Logs261Builder : EvtLogLstBuilder
    {
        public Logs261Builder()
        {
            Trace.WriteLine("Logs261Builder Object Created");
        }

        public override void buildList()
        {
            EventLogQuery query = new EventLogQuery("Microsoft-Windows-TerminalServices-RemoteConnectionManager/Operational", PathType.LogName);
            XmlDocument doc = new XmlDocument();
            try
            {
                using (EventLogReader eventLogReader = new EventLogReader(query))
                for (EventRecord eventInstance = eventLogReader.ReadEvent(); eventInstance != null; eventInstance = eventLogReader.ReadEvent())
                using (eventInstance)
                {
                    if (eventInstance.Id == 261)
                    {
                        doc.LoadXml(eventInstance.ToXml());
                        // The record id is parsed from the EventRecordID element of the record's
                        // XML.
                        this._evtLogs.Add(new EvtLog(eventInstance.Id, int.Parse(doc.GetElementsByTagName("EventRecordID")[0].InnerXml),
                            "", "", "", 0, "", "", eventInstance.TimeCreated));
                    }
                }
            }
            catch (EventLogNotFoundException e)
            {
                Console.WriteLine("Could not find the external log to query! " + e.Message);
                return;
            }
            catch (Exception e)
            {
                Trace.WriteLine("EXCEPTION: " + e.StackTrace);
            }
            Trace.WriteLine("buildList");
            return;
        }
    }
}
