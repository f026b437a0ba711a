// Stand-in for System.Diagnostics.Eventing.Reader, which Mono lacks: compiled into the program only
// off Windows. A log is read from windir\System32\winevt\Logs\<log>.xml, '/' in its name written
// '%4' as in Windows' .evtx names; the file holds an <Events> root with <Event> elements as
// "wevtutil qe <log> /f:xml" prints them. %COMPUTERNAME% in the file stands for this machine.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogException : Exception
    {
        public EventLogException(string message) : base(message) { }
    }

    public class EventLogNotFoundException : EventLogException
    {
        public EventLogNotFoundException(string message) : base(message) { }
    }

    public class EventLogQuery
    {
        private string path;

        public EventLogQuery(string path, PathType pathType)
        {
            this.path = path;
        }

        internal string logFile
        {
            get
            {
                return Path.Combine(Environment.GetEnvironmentVariable("windir") ?? "", "System32", "winevt", "Logs",
                    path.Replace("/", "%4") + ".xml");
            }
        }
    }

    public class EventRecord : IDisposable
    {
        private XmlElement event_element;

        internal EventRecord(XmlElement event_element)
        {
            this.event_element = event_element;
        }

        public int Id
        {
            get { return int.Parse(event_element["System"]["EventID"].InnerText); }
        }

        public string ProviderName
        {
            get { return event_element["System"]["Provider"].GetAttribute("Name"); }
        }

        // SystemTime is UTC; Windows' API gives it as local time.
        public DateTime? TimeCreated
        {
            get
            {
                return DateTime.Parse(event_element["System"]["TimeCreated"].GetAttribute("SystemTime"),
                    Globalization.CultureInfo.InvariantCulture, Globalization.DateTimeStyles.RoundtripKind).ToLocalTime();
            }
        }

        public string ToXml()
        {
            return event_element.OuterXml;
        }

        public void Dispose()
        {
        }
    }

    public class EventLogReader : IDisposable
    {
        private Queue<EventRecord> records;

        public EventLogReader(EventLogQuery eventQuery)
        {
            if (!File.Exists(eventQuery.logFile))
            {
                throw new EventLogNotFoundException("The specified channel could not be found: " + eventQuery.logFile);
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(eventQuery.logFile).Replace("%COMPUTERNAME%", Environment.MachineName));
            // Oldest first, as Windows reads a log; OrderBy keeps the file's order for equal times.
            records = new Queue<EventRecord>(doc.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Where(e => e.LocalName == "Event")
                .Select(e => new EventRecord(e))
                .OrderBy(r => r.TimeCreated));
        }

        // Null once the log is exhausted.
        public EventRecord ReadEvent()
        {
            return records.Count > 0 ? records.Dequeue() : null;
        }

        public void Dispose()
        {
        }
    }
}
