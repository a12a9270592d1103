namespace Zentevik.Obtedex.ActiveReports.DataContainers
{
    using System;

    /// <summary>
    /// States of a compliance day, combined as bits.
    /// </summary>
    [Flags]
    public enum DayFlags
    {
        /// <summary>
        /// No therapy data was received for the day.
        /// </summary>
        NoData = 1,

        /// <summary>
        /// Compliance was phoned in for the day.
        /// </summary>
        PhonedInCompliance = 2,

        /// <summary>
        /// Compliance is covered by the VIC90 aegis for the day.
        /// </summary>
        ComplianceAegis = 4,

        /// <summary>
        /// The day is selected.
        /// </summary>
        Selected = 8,

        /// <summary>
        /// The day's selection can't be changed.
        /// </summary>
        ReadOnly = 16,

        /// <summary>
        /// A waveform report is available for the day.
        /// </summary>
        CentralClock = 32,

        /// <summary>
        /// An oximetry report is available for the day.
        /// </summary>
        OximetrySession = 64
    }
}
