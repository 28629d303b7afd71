/*
 * Copies an event's SourceContext value into ScopedSourceContext when that property is not already
 * set; events without SourceContext pass through unchanged.
 */
using Serilog.Core;
using Serilog.Events;

namespace QuaveBex.utils
{
    public class ConditionalSourceContextEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent.Properties.TryGetValue("SourceContext", out var sourceContext))
            {
                logEvent.AddPropertyIfAbsent(new LogEventProperty("ScopedSourceContext", sourceContext));
            }
        }
    }
}
