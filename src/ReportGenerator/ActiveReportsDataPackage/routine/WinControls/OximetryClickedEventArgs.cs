namespace Zentevik.Obtedex.ActiveReports.WinControls 
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Context object for an Oximetry chart click.
    /// Provides calling application with Oximetry page POUDay object corresponding to display location.
    /// </summary>
    public class OximetryClickedArgs : System.EventArgs
    {
        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public OximetryClickedArgs()
        {
        }

        /// <summary>
        /// Constructor taking the clicked day
        /// </summary>
        public OximetryClickedArgs(DataContainers.POUDay day)
        {
            // The day is stored as given, with no null check, so Day can be null here, as after
            // the parameterless constructor; it stays settable afterwards.
            this.Day = day;
        }

        /// <summary>
        /// Day object passed on construction.
        /// </summary>
        public DataContainers.POUDay Day { get; set; }
    }
}
