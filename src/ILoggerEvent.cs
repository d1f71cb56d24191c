namespace HealthMonitoring
{
    /// <summary>
    /// A simple interface for events in the health Monitoring API that lets them choose the logger and level
    /// </summary>
    internal interface ILoggerEvent
    {
        /// <summary>
        /// Gets or sets the log level that should be used for this event
        /// </summary>
        Level Level { get; set; }

        /// <summary>
        /// Gets or sets the name of the logger that should be used for this event
        /// </summary>
        string LogName { get; set; }
    }
}
