/*
 * Severity levels in rising order; NONE marks entries whose level was not matched.
 */
namespace LogAnalyzer
{
    public enum LOG_LEVEL
    {
        NONE = 0,
        TRACE = 1,
        DEBUG = 2,
        INFO = 3,
        WARN = 4,
        ERROR = 5,
        FATAL = 6
    }
}
