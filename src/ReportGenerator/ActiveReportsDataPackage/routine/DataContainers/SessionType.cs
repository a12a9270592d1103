namespace Zentevik.Obtedex.ActiveReports.DataContainers
{
    /// <summary>
    /// Kind of a compliance session.
    /// </summary>
    public enum SessionType
    {
        /// <summary>
        /// A therapy session.
        /// </summary>
        Normal,

        /// <summary>
        /// A blower pseudo-session.
        /// </summary>
        Pseudo
    }
}
