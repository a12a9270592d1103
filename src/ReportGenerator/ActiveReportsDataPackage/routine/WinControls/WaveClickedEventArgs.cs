namespace Zentevik.Obtedex.ActiveReports.WinControls 
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Context object for a Waveform chart click.
    /// Provides calling application with Waveform page POUDay object corresponding to display location.
    /// </summary>
    public class WaveClickedArgs : System.EventArgs
    {
        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public WaveClickedArgs()
        {
        }

        /// <summary>
        /// Constructor taking the clicked day
        /// </summary>
        public WaveClickedArgs(DataContainers.POUDay day)
        {
            // The reference itself is kept, so a handler gets the same POUDay as the clicked row.
            // With the parameterless constructor, Day stays null until it is set.
            this.Day = day;
        }

        /// <summary>
        /// Day object passed on construction.
        /// </summary>
        public DataContainers.POUDay Day { get; set; }
    }
}
