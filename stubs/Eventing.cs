// Stand-in for Windows' event-log reader (System.Diagnostics.Eventing.Reader), which Mono lacks.
// A log is the file <dir>/<log name>.xml in the folder that MONO_EVENTLOG_TYPE=local:<dir> names:
// an <Events> root holding <Event> elements as Windows renders them, without a namespace.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogQuery
    {
        /// <summary>
        /// pathType is ignored and the path is always read as a log name, while Windows also
        /// accepts PathType.FilePath for saved log files.
        /// </summary>
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        internal string Path { get; set; }
        internal string Query { get; set; }
    }

    public class EventProperty
    {
        public object Value { get; set; }
    }

    public class EventRecord : IDisposable
    {
        private readonly XElement system;
        private readonly XElement eventElement;

        internal EventRecord(XElement eventElement)
        {
            this.eventElement = eventElement;
            system = eventElement.Element("System");
            // Every property value here is the Data element's text, while Windows gives typed
            // values such as integers or a SecurityIdentifier.
            Properties = eventElement.Elements("EventData").Elements("Data").Select(data => new EventProperty { Value = data.Value }).ToList();
        }

        public int Id => (int)system.Element("EventID");
        public string ProviderName => (string)system.Element("Provider")?.Attribute("Name");
        public DateTime? TimeCreated => ((DateTime?)system.Element("TimeCreated")?.Attribute("SystemTime"))?.ToLocalTime();

        // Null where the event names no user.
        public SecurityIdentifier UserId
        {
            get
            {
                var sid = (string)system.Element("Security")?.Attribute("UserID");
                return sid != null ? new SecurityIdentifier(sid) : null;
            }
        }

        public IList<EventProperty> Properties { get; }

        public string FormatDescription()
        {
            return (string)eventElement.Element("RenderingInfo")?.Element("Message");
        }

        public void Dispose()
        {
        }
    }

    public class EventLogReader : IDisposable
    {
        private readonly IEnumerator<XElement> events;

        public EventLogReader(EventLogQuery eventQuery)
        {
            var store = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") ?? "";
            var file = Path.Combine(store.StartsWith("local:") ? store.Substring(6) : "", eventQuery.Path + ".xml");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException($"The specified channel could not be found: {eventQuery.Path}", file);
            }

            events = XDocument.Load(file).Root.XPathSelectElements(eventQuery.Query).GetEnumerator();
        }

        // Null after the last event.
        public EventRecord ReadEvent()
        {
            return events.MoveNext() ? new EventRecord(events.Current) : null;
        }

        public void Dispose()
        {
            events.Dispose();
        }
    }
}
