namespace HealthMonitoring
{
    using System;

    /// <summary>
    /// Summary description for Default.
    /// </summary>
    public class _Default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            int i = -1;
            // Custom health event codes must be above WebEventCodes.WebExtendedBase (100000), so
            // 150000 is allowed; the explicit Error level overrides the provider's configured
            // default level for this event.
            LoggerWebRequestEvent thisEvent = new LoggerWebRequestEvent(
                this, 150000, Level.Error, "i cannot be less than zero and is currently {0}", i);
            thisEvent.Raise();
        }
    }
}
