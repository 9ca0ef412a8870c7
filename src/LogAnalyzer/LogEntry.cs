/*
 * One parsed log entry: timestamp, 1-based first line number, severity and full multi-line text.
 */
using System;

namespace LogAnalyzer
{
    public class LogEntry
    {
        public DateTime DTime { get; set; }
        
        public int Line { get; set; }
        public LOG_LEVEL Level { get; set; }
        public string Message { get; set; }
    }
}
