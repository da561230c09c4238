using System;
using System.IO;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Json;

namespace FileJugglerCore.Log
{
    /// <summary>
    /// Writes an event as one JSON object that LiteDB's JsonSerializer reads back: "_t" time (as a
    /// LiteDB date), "_l" level, "_mt" message template, "_m" rendered message, "_x" exception,
    /// then the event's properties. A property whose name starts with "_" gets one more "_".
    /// </summary>
    public class FileJugglerLiteDbJsonFormatter : ITextFormatter
    {
        private readonly JsonValueFormatter valueFormatter;

        public FileJugglerLiteDbJsonFormatter(JsonValueFormatter valueFormatter)
        {
            this.valueFormatter = valueFormatter ?? new JsonValueFormatter(typeTagName: "$type");
        }

        public void Format(LogEvent logEvent, TextWriter output)
        {
            output.Write("{\"_t\":{\"$date\":\"");
            output.Write(logEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            output.Write("\"},\"_l\":\"");
            output.Write(logEvent.Level);
            output.Write("\",\"_mt\":");
            JsonValueFormatter.WriteQuotedJsonString(logEvent.MessageTemplate.Text, output);
            output.Write(",\"_m\":");
            JsonValueFormatter.WriteQuotedJsonString(logEvent.RenderMessage(), output);
            if (logEvent.Exception != null)
            {
                output.Write(",\"_x\":");
                JsonValueFormatter.WriteQuotedJsonString(logEvent.Exception.ToString(), output);
            }

            foreach (var property in logEvent.Properties)
            {
                var name = property.Key.StartsWith("_", StringComparison.Ordinal) ? "_" + property.Key : property.Key;
                output.Write(',');
                JsonValueFormatter.WriteQuotedJsonString(name, output);
                output.Write(':');
                valueFormatter.Format(property.Value, output);
            }

            output.Write('}');
        }
    }
}
