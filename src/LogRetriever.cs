/*
 * constructLogList resets the builder's list and fills it, and getEvtLogLst returns that list; a
 * builder must be set through evtLogBuilder before either call.
 */
using System;
using System.Collections.Generic;

namespace ServVulnCheck
{
    class LogRetriever
    {
        private EvtLogLstBuilder _evtLogBuilder;

        public EvtLogLstBuilder evtLogBuilder
        {
            set { this._evtLogBuilder = value; }
        }

        public List<EvtLog> getEvtLogLst()
        {
            return this._evtLogBuilder.evtLogs;
        }

        public void constructLogList()
        {
            System.Console.WriteLine("Reading Event Logs...");
            this._evtLogBuilder.createNewEvtLogLst();
            this._evtLogBuilder.buildList();
        }
    }
}
