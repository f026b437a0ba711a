/*
 * Pairs a chain of Security logon records with the 261 records matched to it by time; both lists
 * are the references passed in.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ServVulnCheck
{
    class RdpConnLog
    {
        private List<EvtLog> _logs_462x;
        private List<EvtLog> _logs_261;

        public RdpConnLog(List<EvtLog> logs_462x, List<EvtLog> logs_261)
        {
            this._logs_462x = logs_462x;
            this._logs_261 = logs_261;
        }

        public void print_pair()
        {
            // Reads the first logon record, so the logon list must not be empty.
            Trace.WriteLine("462x LOGS: " + this._logs_462x.Count + "  THEIR 261 LOGS: " + this._logs_261.Count +
                "  DATE: " + this._logs_462x[0].log_time.Value);
        }

        public List<EvtLog> logs_462x
        {
            set { this._logs_462x = value; }
            get { return this._logs_462x; }
        }
        /// <summary>
        /// True when there are at most three fewer 261 records than logon records: with 5 logon
        /// records, 2 or more 261 records pass.
        /// </summary>
        public bool c261Eqc462x()
        {
            if (this._logs_261.Count >= this._logs_462x.Count - 3)
            {
                return true;
            }
            return false;
        }
    }
}
