// A stand-in, not the project's code: the part of ASP.NET's health monitoring that Mono's System.Web lacks,
// with only what this project calls. It is compiled in only off Windows, where the real System.Web is missing.
[assembly: System.Web.PreApplicationStartMethod(typeof(System.Web.Management.WebManagementEvent), "ShutdownProvidersAtEnd")]

namespace System.Web.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Configuration.Provider;
    using System.Threading;
    using System.Web.Configuration;

    /// <summary>
    /// The base of the events a site raises itself; Mono's WebBaseEvent can neither raise nor print itself.
    /// </summary>
    public class WebManagementEvent : WebBaseEvent
    {
        /// <summary>
        /// The healthMonitoring providers by name, each created at the first event sent to it.
        /// </summary>
        private static readonly Dictionary<string, WebEventProvider> _providers = new Dictionary<string, WebEventProvider>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WebManagementEvent"/> class.
        /// </summary>
        protected internal WebManagementEvent(string message, object eventSource, int eventCode)
            : base(message, eventSource, eventCode) {
        }

        /// <summary>
        /// Run by ASP.NET before the application starts, so that the providers are shut down as its AppDomain
        /// unloads ahead of log4net's own handler, which closes the appenders: a buffered provider loses nothing.
        /// </summary>
        public static void ShutdownProvidersAtEnd() {
            AppDomain.CurrentDomain.DomainUnload += delegate {
                lock (_providers) {
                    foreach (WebEventProvider provider in _providers.Values) {
                        provider.Shutdown();
                    }
                }
            };
        }

        /// <summary>
        /// Hands the event to the provider of each healthMonitoring rule whose event mapping's type it is an instance of.
        /// </summary>
        public override void Raise() {
            var section = (HealthMonitoringSection)ConfigurationManager.GetSection("system.web/healthMonitoring");
            if (section == null || !section.Enabled) {
                return;
            }

            foreach (RuleSettings rule in section.Rules) {
                EventMappingSettings mapping = section.EventMappings[rule.EventName];
                Type mappedType = mapping == null ? null : Type.GetType(mapping.Type);
                if (mappedType == null || !mappedType.IsInstanceOfType(this)) {
                    continue;
                }

                WebEventProvider provider;
                lock (_providers) {
                    if (!_providers.TryGetValue(rule.Provider, out provider)) {
                        provider = (WebEventProvider)ProvidersHelper.InstantiateProvider(section.Providers[rule.Provider], typeof(WebEventProvider));
                        _providers.Add(rule.Provider, provider);
                    }
                }
                provider.ProcessEvent(this);
            }
        }

        /// <summary>
        /// Gives the event code and message, which the provider's log line shows.
        /// </summary>
        public override string ToString() {
            return String.Format("Event code: {0} Event message: {1}", EventCode, Message);
        }
    }

    /// <summary>
    /// An event about a request.
    /// </summary>
    public class WebRequestEvent : WebManagementEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebRequestEvent"/> class.
        /// </summary>
        protected internal WebRequestEvent(string message, object eventSource, int eventCode)
            : base(message, eventSource, eventCode) {
        }
    }

    /// <summary>
    /// An event about an error, with its exception.
    /// </summary>
    public class WebErrorEvent : WebManagementEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebErrorEvent"/> class.
        /// </summary>
        protected internal WebErrorEvent(string message, object eventSource, int eventCode, Exception exception)
            : base(message, eventSource, eventCode) {
            ErrorException = exception;
        }

        /// <summary>
        /// Gets the error's exception.
        /// </summary>
        public Exception ErrorException { get; private set; }
    }

    /// <summary>
    /// A provider that the healthMonitoring rules send events to.
    /// </summary>
    public abstract class WebEventProvider : ProviderBase
    {
        /// <summary>
        /// Processes an event sent to the provider.
        /// </summary>
        public abstract void ProcessEvent(WebBaseEvent raisedEvent);

        /// <summary>
        /// Writes out the events the provider holds.
        /// </summary>
        public abstract void Flush();

        /// <summary>
        /// Ends the provider's work as the application ends.
        /// </summary>
        public abstract void Shutdown();
    }

    /// <summary>
    /// A provider that can hold events and hand them on in batches, on its buffer mode's schedule or on Flush.
    /// </summary>
    public abstract class BufferedWebEventProvider : WebEventProvider
    {
        /// <summary>
        /// The events held since the last flush.
        /// </summary>
        private readonly List<WebBaseEvent> _buffer = new List<WebBaseEvent>();

        /// <summary>
        /// Flushes every regularFlushInterval of the buffer mode, when buffering.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Gets a value indicating whether the provider holds events before it writes them.
        /// </summary>
        public bool UseBuffering { get; private set; }

        /// <summary>
        /// Takes buffer and bufferMode out of the config and starts the flush schedule when buffering.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config) {
            UseBuffering = Convert.ToBoolean(config["buffer"]);
            string bufferMode = config["bufferMode"];
            config.Remove("buffer");
            config.Remove("bufferMode");

            if (UseBuffering) {
                var section = (HealthMonitoringSection)ConfigurationManager.GetSection("system.web/healthMonitoring");
                TimeSpan interval = section.BufferModes[bufferMode].RegularFlushInterval;
                _timer = new Timer(delegate { Flush(); }, null, interval, interval);
            }

            base.Initialize(name, config);
        }

        /// <summary>
        /// Holds the event until the next flush.
        /// </summary>
        public override void ProcessEvent(WebBaseEvent eventRaised) {
            lock (_buffer) {
                _buffer.Add(eventRaised);
            }
        }

        /// <summary>
        /// Writes a batch of held events.
        /// </summary>
        public abstract void ProcessEventFlush(WebEventBufferFlushInfo flushInfo);

        /// <summary>
        /// Hands all held events to <see cref="ProcessEventFlush"/> in one batch.
        /// </summary>
        public override void Flush() {
            WebBaseEvent[] events;
            lock (_buffer) {
                events = _buffer.ToArray();
                _buffer.Clear();
            }

            if (events.Length > 0) {
                ProcessEventFlush(new WebEventBufferFlushInfo { Events = new WebBaseEventCollection(events) });
            }
        }

        /// <summary>
        /// Stops the flush schedule.
        /// </summary>
        public override void Shutdown() {
            if (_timer != null) {
                _timer.Dispose();
            }
        }
    }

    /// <summary>
    /// A batch of events that a buffered provider writes together.
    /// </summary>
    public sealed class WebEventBufferFlushInfo
    {
        /// <summary>
        /// Gets the batch's events.
        /// </summary>
        public WebBaseEventCollection Events { get; internal set; }
    }

    /// <summary>
    /// A read-only list of events.
    /// </summary>
    public sealed class WebBaseEventCollection : ReadOnlyCollectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebBaseEventCollection"/> class.
        /// </summary>
        public WebBaseEventCollection(ICollection events) {
            InnerList.AddRange(events);
        }
    }
}
