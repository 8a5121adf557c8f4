/*
 * Log severities numbered Error 0, Info 1 and Warn 2; LogMessagePayloadType reuses the last two
 * values.
 */
namespace GalnoDex.Excel.Models
{
    public enum LogLevel
    {
        Error,
        Info,
        Warn,
    }
}
