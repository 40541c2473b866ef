/*
 * Parts a log line can hold; LogEntryFormatter writes them in the order its field array lists
 * them.
 */
namespace SetupLanbero.Tools.Formatters
{
    public enum LogOutputField
    {
        LEVEL,
        DATE_TIME,
        MESSAGE
    }
}
