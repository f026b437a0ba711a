/*
 * Reads the System log and keeps each 56 record as an EvtLog with id, record id and time. Its
 * source address is the text of the record's second Data element, while the user fields are empty
 * and the logon type is 0. Only a missing log is caught; any other exception leaves buildList and
 * reaches its caller.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Xml;


namespace ServVulnCheck
{
    class Logs56Builder : EvtLogLstBuilder
    {
       public override void buildList()
        {
            EventLogQuery query = new EventLogQuery("System", PathType.LogName);
            
            XmlDocument doc = new XmlDocument();

            try
            {
                using (EventLogReader eventLogReader = new EventLogReader(query))
                for (EventRecord eventInstance = eventLogReader.ReadEvent(); eventInstance != null; eventInstance = eventLogReader.ReadEvent())
                using (eventInstance)
                {
                    if (eventInstance.Id == 56)
                    {
                        doc.LoadXml(eventInstance.ToXml());
                        // Event 56 of another provider may carry fewer than two Data elements, and
                        // so no address: such a record is skipped.
                        if (doc.GetElementsByTagName("Data").Count < 2)
                        {
                            continue;
                        }
                        // Index 1 is the second Data element, which the count check above
                        // guarantees exists.
                        this._evtLogs.Add(new EvtLog(eventInstance.Id, int.Parse(doc.GetElementsByTagName("EventRecordID")[0].InnerXml),
                            doc.GetElementsByTagName("Data")[1].InnerXml, "", "", 0, "", "", eventInstance.TimeCreated));
                        
                    }
                }
            }
            catch (EventLogNotFoundException e)
            {
                Console.WriteLine("Could not find the external log to query! " + e.Message);
            }
            return;
        }
    }
}
