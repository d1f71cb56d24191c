namespace HealthMonitoring {
    /// <summary>
    /// Provides a simple wrapper around the logging levels for the interface so that give future compatibility and comparison. does not
    /// easily allow for levels outside of this enum
    /// </summary>
    public enum Level {
        /// No logger override specified.
        Default = 0,
        /// Debug level logging.
        Debug = 1,
        /// Information level logging.
        Info = 2,
        /// Warning level logging.
        Warn = 3,
        /// Error level logging.
        Error = 4,
        /// Fatal level logging.
        Fatal = 5
    }
}
