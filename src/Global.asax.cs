namespace HealthMonitoring
{
    using System;

    using log4net;
    using log4net.Config;

    /// <summary>
    /// Application level events including starting and shutting down
    /// </summary>
    public class Global : System.Web.HttpApplication {
        /// <summary>
        /// Setup the log4net logger
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Application_Start(object sender, EventArgs e) {
            // Reads the log4net section from the application config once, before any event can
            // reach the provider.
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// Handles the end of the application.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Application_End(object sender, System.EventArgs e) {

        }

        /// <summary>
        /// Adds user and session information to each request so that its available in the logs
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Application_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            // The log always gets a value; "none" stands in for anonymous users or a failed
            // identity lookup.
            string userName = "none";

            try {
                if (User.Identity.IsAuthenticated) {
                    userName = User.Identity.Name;
                }
            } catch (Exception) { }

            // ThreadContext is per thread, so these values are set again before every request's
            // handler runs on that thread.
            ThreadContext.Properties["UserName"] = userName;

            string sessionId = "none";

            // Reading Session throws when the handler has no session state, so that case falls
            // back to "none".
            try {
                if (Session != null) {
                    sessionId = Session.SessionID;
                }
            } catch (Exception) {}

            ThreadContext.Properties["SessionId"] = sessionId;
        }
    }
}
