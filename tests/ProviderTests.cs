namespace HealthMonitoring.Tests
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration.Provider;
    using System.Linq;
    using System.Web.Management;

    using log4net;
    using log4net.Appender;
    using log4net.Config;
    using Xunit;

    /// <summary>
    /// Drives the provider as ASP.NET does: Initialize, then ProcessEvent, Flush and Shutdown.
    /// </summary>
    public class ProviderTests
    {
        /// <summary>
        /// Receives all that a test logs.
        /// </summary>
        private readonly MemoryAppender _appender = new MemoryAppender();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProviderTests"/> class, logging to memory alone.
        /// </summary>
        public ProviderTests() {
            LogManager.ResetConfiguration();
            BasicConfigurator.Configure(_appender);
        }

        [Fact]
        public void Initialize_DefaultsLevelToInfoAndTakesAnyCase() {
            var provider = Create("loggerName", "Site");
            provider.ProcessEvent(Event(Level.Default));
            Create("loggerName", "Site", "level", "warn").ProcessEvent(Event(Level.Default));

            Assert.Equal(new[] { "INFO", "WARN" }, LoggedLevels());
            Assert.Equal("A buffered appender that writes the events to the specified log4net log", provider.Description);
        }

        [Fact]
        public void Initialize_RefusesMissingConfigOrLoggerNameAndUnknownLevel() {
            Assert.Throws<ArgumentNullException>(() => new Log4NetBufferedWebEventProvider().Initialize(null, null));
            Assert.Throws<ProviderException>(() => Create("level", "INFO"));
            Assert.Throws<ProviderException>(() => Create("loggerName", "Site", "level", "LOUD"));
        }

        [Fact]
        public void ProcessEvent_LogsAtOnceToConfiguredLoggerAndLevel() {
            Create("loggerName", "Site", "level", "WARN").ProcessEvent(Event(Level.Default));

            var logged = Assert.Single(_appender.GetEvents());
            Assert.Equal("Site", logged.LoggerName);
            Assert.Equal("WARN", logged.Level.Name);
            Assert.Contains("i is -1", logged.RenderedMessage);
        }

        [Fact]
        public void ProcessEvent_LogsErrorEventAtErrorWithItsException() {
            var exception = new InvalidOperationException();
            Create("loggerName", "Site", "level", "DEBUG").ProcessEvent(new ErrorEvent(exception));

            var logged = Assert.Single(_appender.GetEvents());
            Assert.Equal("ERROR", logged.Level.Name);
            Assert.Same(exception, logged.ExceptionObject);
        }

        [Fact]
        public void ProcessEvent_LoggerEventChoosesItsLoggerAndLevel() {
            var raised = Event(Level.Fatal);
            raised.LogName = "Own";
            Create("loggerName", "Site").ProcessEvent(raised);

            var logged = Assert.Single(_appender.GetEvents());
            Assert.Equal("Own", logged.LoggerName);
            Assert.Equal("FATAL", logged.Level.Name);
        }

        [Fact]
        public void Buffered_HoldsEventsUntilFlushAndShutdownWritesTheRest() {
            var provider = Create("loggerName", "Site", "buffer", "true", "bufferMode", "Hourly");
            provider.ProcessEvent(Event(Level.Default));
            provider.ProcessEvent(Event(Level.Error));
            Assert.Empty(LoggedLevels());

            provider.Flush();
            Assert.Equal(new[] { "INFO", "ERROR" }, LoggedLevels());

            provider.ProcessEvent(Event(Level.Warn));
            provider.Shutdown();
            Assert.Equal(new[] { "INFO", "ERROR", "WARN" }, LoggedLevels());
        }

        /// <summary>
        /// Initializes a provider from attribute names and values in turn, as its providers entry gives them.
        /// </summary>
        private static Log4NetBufferedWebEventProvider Create(params string[] attributes) {
            var config = new NameValueCollection();
            for (int i = 0; i < attributes.Length; i += 2) {
                config.Add(attributes[i], attributes[i + 1]);
            }

            var provider = new Log4NetBufferedWebEventProvider();
            provider.Initialize(null, config);
            return provider;
        }

        /// <summary>
        /// Creates the site's kind of event at the given level.
        /// </summary>
        private LoggerWebRequestEvent Event(Level level) {
            return new LoggerWebRequestEvent(this, 150000, level, "i is {0}", -1);
        }

        /// <summary>
        /// Gives the level names of the logged events, in order.
        /// </summary>
        private string[] LoggedLevels() {
            return _appender.GetEvents().Select(e => e.Level.Name).ToArray();
        }

        /// <summary>
        /// An error event with its exception, as ASP.NET raises for a failed request.
        /// </summary>
        private class ErrorEvent : WebErrorEvent
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ErrorEvent"/> class.
            /// </summary>
            public ErrorEvent(Exception exception)
                : base("failed", null, 150001, exception) {
            }
        }
    }
}
