namespace Zentevik.Obtedex.ActiveReports.DataContainers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One day of a patient's compliance: its sessions and flags.
    /// </summary>
    public class POUDay
    {
        /// <summary>
        /// Constructor taking the day's date
        /// </summary>
        public POUDay(DateTime date)
        {
            this.Date = date;
            // Sessions is set only here and has a private setter, so it is never null. Callers add
            // to it rather than replace it.
            this.Sessions = new List<ComplianceSession>();
        }

        /// <summary>
        /// Date of the day.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Sessions of the day.
        /// </summary>
        public IList<ComplianceSession> Sessions { get; private set; }

        /// <summary>
        /// States of the day.
        /// </summary>
        public DayFlags Flags { get; set; }

        /// <summary>
        /// Whether the day is selected: the Selected bit of Flags.
        /// </summary>
        public bool Selected
        {
            get { return ( this.Flags & DayFlags.Selected ) == DayFlags.Selected; }
            // Only the Selected bit changes and other bits are kept. For example, ReadOnly |
            // Selected (24) set to false gives ReadOnly (16).
            set { this.Flags = value ? this.Flags | DayFlags.Selected : this.Flags & ~DayFlags.Selected; }
        }

        /// <summary>
        /// Summed duration of the day's Normal sessions.
        /// </summary>
        public TimeSpan TherapyTotal
        {
            get { return this.Total(SessionType.Normal); }
        }

        /// <summary>
        /// Summed duration of the day's Pseudo sessions.
        /// </summary>
        public TimeSpan BlowerTotal
        {
            get { return this.Total(SessionType.Pseudo); }
        }

        TimeSpan Total(SessionType type)
        {
            // Sums ticks as a long. With no sessions of the type the result is TimeSpan.Zero. For
            // example, Normal sessions of 4.5 h and 1 h give 5:30.
            return new TimeSpan(this.Sessions.Where(session => session.Type == type).Sum(session => session.Duration.Ticks));
        }
    }
}
