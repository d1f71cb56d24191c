namespace HealthMonitoring
{
    using System;
    using System.Web.Management;

    /// <summary>
    /// A request event that chooses the level, and where set the logger, that the provider writes it with.
    /// </summary>
    public class LoggerWebRequestEvent : WebRequestEvent, ILoggerEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerWebRequestEvent"/> class.
        /// </summary>
        /// <param name="eventSource">The object that raises the event.</param>
        /// <param name="eventCode">The event code, above WebEventCodes.WebExtendedBase.</param>
        /// <param name="level">The level to log the event at; Default keeps the provider's level.</param>
        /// <param name="messageFormat">The message, as a composite format string.</param>
        /// <param name="args">The values formatted into the message.</param>
        public LoggerWebRequestEvent(object eventSource, int eventCode, Level level, string messageFormat, params object[] args)
            : base(String.Format(messageFormat, args), eventSource, eventCode) {
            Level = level;
        }

        /// <summary>
        /// Gets or sets the log level that should be used for this event
        /// </summary>
        public Level Level { get; set; }

        /// <summary>
        /// Gets or sets the name of the logger that should be used for this event; null keeps the provider's logger
        /// </summary>
        public string LogName { get; set; }
    }
}
