/*
 * Turns an exception and all its inner exceptions into indented text. Decode starts the recursion
 * with no indent, and each deeper level adds two spaces.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SetupCore;

namespace SetupLanbero.Tools.Logging
{
    /// <summary>
    /// Writes an exception as text: its type, code (for a setup exception), message and stack, then
    /// each inner exception the same way.
    /// </summary>
    public class ObjectDecoder
    {
        public string Decode(Exception exception)
        {
            var text = new StringBuilder();
            Append(text, exception, string.Empty);
            return text.ToString();
        }

        private static void Append(StringBuilder text, Exception exception, string indent)
        {
            // A setup exception's line reads type, its code in brackets, a colon, then the
            // message. Other exceptions have no bracketed part.
            var code = exception is SetupException setupException ? $" [{setupException.InternalErrorCode}]" : string.Empty;
            text.AppendLine($"{indent}{exception.GetType().FullName}{code}: {exception.Message}");
            // StackTrace is null for an exception that was never thrown, so no stack line is
            // written. Only the first line of a multi-line trace gets the indent.
            if (exception.StackTrace != null)
            {
                text.AppendLine(indent + exception.StackTrace);
            }

            // An AggregateException lists every inner exception at the same depth. Any other
            // exception gives a one-element array, which holds null when there is no inner
            // exception; the loop skips that null.
            var inner = exception is AggregateException aggregate ? aggregate.InnerExceptions : (IEnumerable<Exception>)new[] { exception.InnerException };
            foreach (var innerException in inner)
            {
                if (innerException != null)
                {
                    Append(text, innerException, indent + "  ");
                }
            }
        }
    }
}
