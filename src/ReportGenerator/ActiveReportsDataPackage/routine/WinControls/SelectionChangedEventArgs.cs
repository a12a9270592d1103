namespace Zentevik.Obtedex.ActiveReports.WinControls 
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Context object for a change of a day's selection.
    /// Provides calling application with the POUDay object whose check box was changed.
    /// </summary>
    public class SelectionChangedArgs : System.EventArgs
    {
        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public SelectionChangedArgs()
        {
        }

        /// <summary>
        /// Constructor taking the checked day
        /// </summary>
        public SelectionChangedArgs(DataContainers.POUDay day)
        {
            // The reference itself is kept, so a handler reads the same POUDay the control holds.
            // With the parameterless constructor, Day stays null until it is set.
            this.Day = day;
        }

        /// <summary>
        /// Day object passed on construction.
        /// </summary>
        public DataContainers.POUDay Day { get; set; }
    }
}
