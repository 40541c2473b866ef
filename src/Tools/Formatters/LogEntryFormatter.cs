/*
 * Builds one log line from a level and message: the field array fixes which parts appear and in
 * what order, and the separator joins them.
 */
using System;
using System.Globalization;
using System.Linq;

namespace SetupLanbero.Tools.Formatters
{
    /// <summary>
    /// Joins the chosen fields of a log entry with the separator, e.g. "INFO|2026/01/31 13:05:00|Start".
    /// </summary>
    public class LogEntryFormatter
    {
        private readonly LogOutputField[] _fields;
        private readonly string _dateTimeFormat;
        private readonly string _separator;

        public LogEntryFormatter(LogOutputField[] fields, string dateTimeFormat, string separator)
        {
            _fields = fields;
            _dateTimeFormat = dateTimeFormat;
            _separator = separator;
        }

        public string Format(string level, string message)
        {
            // Fields are written in array order; any value other than LEVEL or DATE_TIME yields
            // the message, a repeated field is written again and an empty array gives an empty
            // string. Local time with the invariant culture: format "yyyy/MM/dd" writes "/" as is.
            // Example: [LEVEL, MESSAGE] with "|" gives "WARN|Disk low".
            return string.Join(_separator, _fields.Select(field =>
                field == LogOutputField.LEVEL ? level
                : field == LogOutputField.DATE_TIME ? DateTime.Now.ToString(_dateTimeFormat, CultureInfo.InvariantCulture)
                : message));
        }
    }
}
