using System;
using System.Globalization;

namespace LogAnalyzer.Example
{
    // Prints the entries of a log whose lines start like "2026-12-01 10:00:02 WARN Disk almost full".
    // Usage: LogAnalyzer.Example <log file> [header lines to skip]
    public class Program
    {
        public static void Main(string[] args)
        {
            using LogParser parser = new LogParser(args[0], @"^\d{4}-\d{2}-\d{2} ");
            // Group 1 captures the date and the time together, so the format must cover both
            // fields.
            parser.DateFetchRules(@"^(\S+ \S+)", "yyyy-MM-dd HH:mm:ss", 1, CultureInfo.InvariantCulture);
            parser.LevelFetchRules(@"^\S+ \S+ (\S+)", 1);
            // The skipped lines still count toward the line numbers that are printed.
            if (args.Length > 1) parser.SkipLines(int.Parse(args[1]));

            LogEntry entry;
            while ((entry = parser.FetchNext()) != null)
            {
                // Write rather than WriteLine, because each message already ends with a newline.
                Console.Write("line {0}, {1:yyyy-MM-dd HH:mm:ss}, {2}:{3}{4}", entry.Line, entry.DTime, entry.Level, Environment.NewLine, entry.Message);
            }
        }
    }
}
