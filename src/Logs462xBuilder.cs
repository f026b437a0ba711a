/*
 * Reads the whole Security log and turns each 4624, 4625, 4647 and 4634 record into an EvtLog.
 * Address, user, domain, logon type, process and workstation come from the Data elements of the
 * record's XML, matched by their Name attribute. Records whose TargetDomainName is NT AUTHORITY
 * are dropped. Records are appended in reader order, which the chain building downstream depends
 * on.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Xml;
using System.Diagnostics;

namespace ServVulnCheck
{
    class Logs462xBuilder : EvtLogLstBuilder
    {
        public Logs462xBuilder()
        {
            Trace.WriteLine("Logs462xBuilder Object Created");
        }

        public override void buildList()
        {
            EventLogQuery query = new EventLogQuery("Security", PathType.LogName);

            XmlDocument doc = new XmlDocument();

            try
            {
                // Each record is disposed after use; the single XmlDocument is reloaded for every
                // kept record, so no content from an earlier record carries over.
                using (EventLogReader eventLogReader = new EventLogReader(query))
                for (EventRecord eventInstance = eventLogReader.ReadEvent(); eventInstance != null; eventInstance = eventLogReader.ReadEvent())
                using (eventInstance)
                {
                    if (eventInstance.Id == 4624 || eventInstance.Id == 4625 || eventInstance.Id == 4647 || eventInstance.Id == 4634)
                    {
                        doc.LoadXml(eventInstance.ToXml());

                        // These defaults stand when a Data element is absent: empty strings, and
                        // logon type 0 through the text 0, which int.Parse accepts.
                        string src_ip = "";
                        string user = "";
                        string domain_name = "";
                        string logont = "0";
                        string process_name = "";
                        string workstation_name = "";
                        foreach (XmlNode node in doc.GetElementsByTagName("Data"))
                        {
                            if (node.Attributes["Name"].Value == "IpAddress")
                            {
                                src_ip = node.InnerXml;
                            }
                            if (node.Attributes["Name"].Value == "TargetUserName")
                            {
                                user = node.InnerXml;
                            }
                            if (node.Attributes["Name"].Value == "TargetDomainName")
                            {
                                domain_name = node.InnerXml;
                            }
                            if (node.Attributes["Name"].Value == "LogonType")
                            {
                                logont = node.InnerXml;
                            }
                            if (node.Attributes["Name"].Value == "LogonProcessName")
                            {
                                process_name = node.InnerXml;
                            }
                            if (node.Attributes["Name"].Value == "WorkstationName")
                            {
                                workstation_name = node.InnerXml;
                            }
                        }

                        // The domain filter runs before parsing, so a dropped record never reaches
                        // int.Parse.
                        if (!domainNameOK(domain_name))
                        {
                            continue;
                        }

                        // LogonType text that int.Parse rejects throws; the general catch then
                        // ends the read, and the records added so far stay in the list.
                        int logon_type = int.Parse(logont);

                        this._evtLogs.Add(new EvtLog(eventInstance.Id, int.Parse(doc.GetElementsByTagName("EventRecordID")[0].InnerXml),
                               src_ip, domain_name, user, logon_type, process_name, workstation_name, eventInstance.TimeCreated));
                    }
                }
            }
            catch (EventLogNotFoundException e)
            {
                Console.WriteLine("Could not find the external log to query! " + e.Message);
                Trace.WriteLine("Could not find the external log to query! " + e.Message);
                return;
            }
            catch (UnauthorizedAccessException)
            {
                // Access and log errors end the read the same way, with a console and trace
                // message, leaving whatever was gathered before the error.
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
            return;
        }

        private bool logonTypeOK(int logon_type)
        {
            if (logon_type == 5)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exact, case-sensitive comparison; any other spelling of the domain is kept.
        /// </summary>
        private bool domainNameOK(String domainName)
        {
            if (domainName == "NT AUTHORITY")
            {
                return false;
            }
            return true;
        }
    }
}
