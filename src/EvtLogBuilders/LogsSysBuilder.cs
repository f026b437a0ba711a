/*
 * Scans the whole System event log and turns records with IDs 7023, 7024, 7031, 7032, 7034 and
 * 7043 into parameter-shaped EvtLog objects added to the inherited _evtLogs list; all other IDs
 * are skipped. For each kept record, the XML is loaded into a shared XmlDocument and its Data
 * elements are copied into the five param slots by a fixed mapping for each ID. Each ID group
 * first checks that enough Data elements exist for the highest index it reads. If not, it still
 * adds the record, but with only ID, record ID and time. A missing log returns at once; other
 * errors are reported, and the partly filled list is kept.
 */
using System;
using System.Linq;

using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Xml;

namespace ServVulnCheck.EvtLogBuilders
{
    class LogsSysBuilder : EvtLogLstBuilder
    {
        public LogsSysBuilder()
        {
            Trace.WriteLine("LogsSysBuilder Object Created");
        }

        public override void buildList()
        {
            EventLogQuery logQuery = new EventLogQuery("System", System.Diagnostics.Eventing.Reader.PathType.LogName);
            XmlDocument eventsXML = new XmlDocument();

            try
            {
                // The reader is disposed when the loop ends or when an exception leaves it.
                using (EventLogReader logReader = new EventLogReader(logQuery))
                for (EventRecord evt = logReader.ReadEvent(); evt != null; evt = logReader.ReadEvent())
                using (evt)
                {
                    // These three IDs share one mapping: Data[0] goes to param1 and Data[1] to
                    // param2.
                    if ((evt.Id == 7023) || (evt.Id == 7024) || (evt.Id == 7034))
                    {
                        eventsXML.LoadXml(evt.ToXml());
                        // The count check guards the highest index used below, so a record with
                        // only one Data element becomes an entry with empty parameters rather than
                        // an index error.
                        if ((eventsXML.GetElementsByTagName("Data") == null) || (eventsXML.GetElementsByTagName("Data").Count < 2))
                        {
                            _evtLogs.Add(
                                new EvtLog(evt.Id,
                                    int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                    null, null, null,
                                    null,
                                    null,
                                    evt.TimeCreated
                                )
                            );
                            // Each continue skips the remaining ID checks, since one event matches
                            // only one group.
                            continue;
                        }
                        _evtLogs.Add(
                            new EvtLog(
                                evt.Id,
                                int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                eventsXML.GetElementsByTagName("Data")[0].InnerXml,
                                eventsXML.GetElementsByTagName("Data")[1].InnerXml,
                                null,
                                null,
                                null,
                                evt.TimeCreated
                            )
                        );
                        continue;
                    }
                    if (evt.Id == 7031)
                    {
                        eventsXML.LoadXml(evt.ToXml());
                        // Needs five elements because Data[4] is read; with only four, all five
                        // params stay null.
                        if ((eventsXML.GetElementsByTagName("Data") == null) || (eventsXML.GetElementsByTagName("Data").Count < 5))
                        {
                            _evtLogs.Add(
                                new EvtLog(evt.Id,
                                    int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                    null, null, null, null, null,
                                    evt.TimeCreated
                                )
                            );
                            continue;
                        }
                        // Example: with Data values a, b, c, d, e this stores param1 a, param2 b,
                        // param3 c, param4 null and param5 e, so the fourth element is not kept.
                        _evtLogs.Add(
                            new EvtLog(
                                evt.Id,
                                int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                eventsXML.GetElementsByTagName("Data")[0].InnerXml,
                                eventsXML.GetElementsByTagName("Data")[1].InnerXml,
                                eventsXML.GetElementsByTagName("Data")[2].InnerXml,
                                null,
                                eventsXML.GetElementsByTagName("Data")[4].InnerXml,
                                evt.TimeCreated
                            )
                        );
                        continue;
                    }
                    if (evt.Id == 7032)
                    {
                        eventsXML.LoadXml(evt.ToXml());
                        // Needs four elements because Data[3] is read.
                        if ((eventsXML.GetElementsByTagName("Data") == null) || (eventsXML.GetElementsByTagName("Data").Count < 4))
                        {
                            _evtLogs.Add(
                                new EvtLog(evt.Id,
                                    int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                    null, null, null, null, null,
                                    evt.TimeCreated
                                )
                            );
                            continue;
                        }
                        // Data[0] is not used here: param1 stays null, and Data[1] to Data[3] go
                        // into param2 to param4.
                        _evtLogs.Add(
                            new EvtLog(
                                evt.Id,
                                int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                null,
                                eventsXML.GetElementsByTagName("Data")[1].InnerXml,
                                eventsXML.GetElementsByTagName("Data")[2].InnerXml,
                                eventsXML.GetElementsByTagName("Data")[3].InnerXml,
                                null,
                                evt.TimeCreated
                            )
                        );
                        continue;
                    }
                    if (evt.Id == 7043)
                    {
                        eventsXML.LoadXml(evt.ToXml());
                        // Only Data[0] is read, so a single element is enough and it becomes
                        // param1.
                        if ((eventsXML.GetElementsByTagName("Data") == null) || (eventsXML.GetElementsByTagName("Data").Count < 1))
                        {
                            _evtLogs.Add(
                                new EvtLog(evt.Id,
                                    int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                    null, null, null, null, null,
                                    evt.TimeCreated
                                )
                            );
                            continue;
                        }
                        _evtLogs.Add(
                            new EvtLog(
                                evt.Id,
                                int.Parse(eventsXML.GetElementsByTagName("EventRecordID")[0].InnerXml),
                                eventsXML.GetElementsByTagName("Data")[0].InnerXml,
                                null, null, null, null,
                                evt.TimeCreated
                            )
                        );
                        continue;
                    }
                }
            }
            catch (EventLogNotFoundException eventLogNotFoundException)
            {
                Console.WriteLine("Could not find the external log to query! " + eventLogNotFoundException.Message);
                Trace.WriteLine("Could not find the external log to query! " + eventLogNotFoundException.Message);
                // A missing System log ends the method without the final trace line.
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

            // Reached after a full scan, or after any handler other than the missing-log one.
            Trace.WriteLine("buildList");
        }
    }
}
