// Stand-in for System.Diagnostics.Eventing.Reader (Windows event channels), which Mono's
// System.Core does not have: without it the hosting service cannot even load. Only what the hosting service
// names. There are no event channels on this system, so a watcher, once enabled, has nothing to
// read and raises no EventRecordWritten.
using System;
using System.Collections.Generic;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType)
        {
        }
    }

    public class EventProperty
    {
        public object Value { get; set; }
    }

    public class EventRecord
    {
        public int Id { get; set; }

        public IList<EventProperty> Properties { get; set; }
    }

    public class EventRecordWrittenEventArgs : EventArgs
    {
        public EventRecord EventRecord { get; set; }
    }

    public class EventLogWatcher : IDisposable
    {
        public EventLogWatcher(EventLogQuery eventQuery)
        {
        }

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        public bool Enabled { get; set; }

        public void Dispose()
        {
            this.Enabled = false;
        }
    }
}
