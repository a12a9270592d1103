namespace Zentevik.Obtedex.ActiveReports.DataContainers
{
    using System;

    /// <summary>
    /// One session of a compliance day, from its start to its end.
    /// </summary>
    public class ComplianceSession
    {
        /// <summary>
        /// Constructor taking the session's start, end and type
        /// </summary>
        public ComplianceSession(DateTime start, DateTime end, SessionType type)
        {
            this.Start = start;
            this.End = end;
            this.Type = type;
        }

        /// <summary>
        /// Start of the session.
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// End of the session.
        /// </summary>
        public DateTime End { get; set; }

        /// <summary>
        /// Type of the session.
        /// </summary>
        public SessionType Type { get; set; }

        /// <summary>
        /// Length of the session, End less Start.
        /// </summary>
        public TimeSpan Duration
        {
            // Both ends are full DateTimes, so a session across midnight needs no special case.
            // For example, 23:00 to 05:00 the next day gives 6 hours.
            get { return this.End - this.Start; }
        }
    }
}
