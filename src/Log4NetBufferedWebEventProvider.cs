namespace HealthMonitoring
{
    using System.Collections.Specialized;
    using System.Web.Management;
    using System.Configuration.Provider;
    using System;

    using log4net;
    using log4net.Core;

    /// <summary>
    /// Provides a log4net adapter for use by the Health Monitoring api to buffer and log
    /// the events raised on a web site into the specified log4net log.
    /// </summary>
    public class Log4NetBufferedWebEventProvider : BufferedWebEventProvider
    {
        /// <summary>
        /// This instance's DeclaringType.
        /// </summary>
        private static readonly Type _thisDeclaringType = typeof(Log4NetBufferedWebEventProvider);

        /// <summary>
        /// The name of the logger to write the logs to
        /// </summary>
        private string _logName;

        /// <summary>
        /// The log level of the event thats been raised
        /// </summary>
        private log4net.Core.Level _logLevel;

        /// <summary>
        /// Initializes the provider and prepares it to receive Health Monitoring Events
        /// </summary>
        /// <param name="name">The name for the provider.</param>
        /// <param name="config">The Web Providers Configuration</param>
        public override void Initialize(string name, NameValueCollection config) {

            // check that the configuration has a vaild value
            if (config == null) {
                // The config is changed below, so a missing collection has to fail here instead of
                // at the first Remove.
                throw new ArgumentNullException("config");
            }

            // check that we have a name and then set it if we dont
            if (String.IsNullOrEmpty(name)) {
                name = "Log4NetBufferedWebEventProvider";
            }

            // check the description is set and then set the default if its not
            if (String.IsNullOrEmpty(config["description"])) {
                // Remove comes before Add because NameValueCollection.Add appends to an existing
                // key rather than replacing it.
                config.Remove("description");
                config.Add("description", "A buffered appender that writes the events to the specified log4net log");
            }

            // get the loggername from the config
            _logName = config["loggerName"];

            if (String.IsNullOrEmpty(_logName)) {
                throw new ProviderException("A default logger name must be provided");
            }

            // Provider-specific keys are taken out before base.Initialize, which rejects
            // attributes it does not recognise.
            config.Remove("loggerName");

            // get the log level from the config
            // the default is Info
            string logLevelConfigValue = config["level"];

            if (String.IsNullOrEmpty(logLevelConfigValue)) {
                logLevelConfigValue = "INFO";
            }
            else {
                // Upper-casing lets "warn" in config match the WARN entry in the repository's
                // level map.
                logLevelConfigValue = logLevelConfigValue.ToUpperInvariant();
            }

            // The level map gives null for a name it does not know, so a typo in config is caught
            // by the check below.
            _logLevel = LogManager.GetRepository().LevelMap[logLevelConfigValue];

            if (_logLevel == null) {
                throw new ProviderException("An invalid level was specified valid values are DEBUG, INFO, WARN, ERROR, FATAL");
            }

            config.Remove("level");

            // Called last, so the base class sees only its own keys and the custom fields are
            // already set when buffering starts.
            base.Initialize(name, config);
        }


        /// <summary>
        /// Overrides the default <see cref="BufferedWebEventProvider.ProcessEvent"/> so
        /// that we can determine if the event should be in a buffer or sent into log4net.
        /// </summary>
        /// <param name="eventRaised">The event being processed</param>
        public override void ProcessEvent(WebBaseEvent eventRaised) {
            // UseBuffering comes from the provider's buffer attribute in config; without buffering
            // each event is logged at once on the raising thread.
            if (UseBuffering) {
                base.ProcessEvent(eventRaised);
            } else {
                LogEvent(eventRaised);
            }
        }

        /// <summary>
        /// Processes the event flush.
        /// </summary>
        /// <param name="flushInfo">The flush info.</param>
        public override void ProcessEventFlush(WebEventBufferFlushInfo flushInfo) {
            // The base class calls this with a batch of events taken from its buffer, whether by
            // its schedule or by Flush.
            foreach (WebBaseEvent webEvent in flushInfo.Events) {
                LogEvent(webEvent);
            }
        }

        /// <summary>
        /// Determines the logger and the level for the event being raised and then logs it.
        /// </summary>
        /// <param name="e">The event raised.</param>
        protected virtual void LogEvent(WebBaseEvent e) {
            try {
                var logName = _logName;
                var level = _logLevel;
                Exception theException = null;

                // An error event always logs at Error with its exception, whatever the configured
                // default level.
                var error = e as WebErrorEvent;
                if (error != null) {
                    theException = error.ErrorException;
                    level = log4net.Core.Level.Error;
                }

                // Checked after the error case, so an ILoggerEvent that is also a WebErrorEvent
                // can still pick its own level and logger.
                var ourEvent = e as ILoggerEvent;
                if (ourEvent != null) {
                    if (ourEvent.LogName != null) {
                        logName = ourEvent.LogName;
                    }
                    // Default means no override, so the error or configured level stays in effect.
                    if (ourEvent.Level != global::HealthMonitoring.Level.Default) {
                        level = LogManager.GetRepository().LevelMap[ourEvent.Level.ToString()];
                    }
                }

                var logger = LogManager.GetLogger(logName);
                // Passing the provider type as the declaring type makes log4net report the caller
                // location above this method.
                logger.Logger.Log(_thisDeclaringType, level, e, theException);
            }
                // we eat the exception here because we do not want to stop the execution
                // of the site when a log event cannot be logged for whatever reason
            catch (Exception) {
            }
        }

        /// <summary>
        /// Shutdowns this provider instance
        /// </summary>
        public override void Shutdown() {
            try {
                // if we still have events in the buffer and we try and shut down without flushing
                // then we lose all that data so try to make sure we push it out to our log
                // before we shut down
                Flush();
            }
                // eat the exception here because we really dont want to stop the shutdown
                // because the flush method failed.
            catch (Exception) { }

            // The base shutdown runs even if Flush threw, because that exception is swallowed
            // above.
            base.Shutdown();
        }
    }
}
