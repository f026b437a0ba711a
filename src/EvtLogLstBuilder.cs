/*
 * Base for log readers: createNewEvtLogLst must run before buildList, because subclasses append to
 * _evtLogs, which is null until then.
 */
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;

namespace ServVulnCheck
{
    abstract class EvtLogLstBuilder
    {
        protected List<EvtLog> _evtLogs;

        public abstract void buildList();
         
        public void createNewEvtLogLst()
        {
            this._evtLogs = new List<EvtLog>();
        }

        public List<EvtLog> evtLogs
        {
            get { return _evtLogs; }
        }
    }
}
