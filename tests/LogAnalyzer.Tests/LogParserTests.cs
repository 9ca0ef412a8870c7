/*
 * Tests LogParser on a short log whose header line comes before three entries, the second entry
 * having an indented continuation line. Each test builds a parser from LinePattern over the Log
 * text, given as a stream or a temp file. Some tests then set date, level or skip rules, always
 * before the first FetchNext. They check the LogEntry values that successive calls return.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

namespace LogAnalyzer.Tests
{
    public class LogParserTests
    {
        /// <summary>
        /// Only lines that begin with a date and a space start an entry, so the header and the
        /// indented line never do.
        /// </summary>
        private const string LinePattern = @"^\d{4}-\d{2}-\d{2} ";
        private const string Log =
            "Log of host1\n" +
            "2026-12-01 10:00:00 INFO Service started\n" +
            "2026-12-01 10:00:02 WARN Disk almost full\n" +
            "  /var at 91%\n" +
            "2026-12-01 10:00:05 done\n";

        private static Stream StreamOf(string text)
        {
            // The MemoryStream starts at position 0, so the parser reads the text from its
            // beginning.
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void OpensALogFileByPathForReadingOnlyAndClosesIt()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Log);
            // The finally block deletes the temp file even when an assertion fails.
            try
            {
                LogParser parser = new LogParser(path, LinePattern);
                Assert.False(parser.Stream.CanWrite);
                Assert.Equal(2, parser.FetchNext().Line);
                Assert.Equal(3, parser.FetchNext().Line);

                // Loading a path again replaces the stream, and the old one is closed, so this
                // reference can no longer read.
                Stream first = parser.Stream;
                parser.Load(path, LinePattern);
                Assert.False(first.CanRead);
                parser.Dispose();
                Assert.False(parser.Stream.CanRead);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadsAStreamThroughTheConstructorAndThroughLoad()
        {
            LogParser parser = new LogParser(StreamOf(Log), LinePattern);
            Assert.Equal(2, parser.FetchNext().Line);

            parser.Load(StreamOf("2026-12-02 08:00:00 INFO other\n"), LinePattern);
            LogEntry entry = parser.FetchNext();
            Assert.Equal(1, entry.Line);
            Assert.StartsWith("2026-12-02 08:00:00 INFO other", entry.Message);
        }

        [Fact]
        public void SplitsEntriesAtLinesMatchingThePattern()
        {
            LogParser parser = new LogParser(StreamOf(Log), LinePattern);
            string nl = Environment.NewLine;

            LogEntry first = parser.FetchNext();
            Assert.Equal(2, first.Line);
            // Each line is stored with Environment.NewLine, not the source "\n", so the
            // expectations are built from nl.
            Assert.Equal("2026-12-01 10:00:00 INFO Service started" + nl, first.Message);

            LogEntry second = parser.FetchNext();
            Assert.Equal(3, second.Line);
            // A line that does not match LinePattern is added to the open entry.
            Assert.Equal("2026-12-01 10:00:02 WARN Disk almost full" + nl + "  /var at 91%" + nl, second.Message);

            LogEntry last = parser.FetchNext();
            Assert.Equal(5, last.Line);
            Assert.Equal("2026-12-01 10:00:05 done" + nl, last.Message);

            Assert.Null(parser.FetchNext());
            Assert.True(parser.IsEof);
        }

        [Fact]
        public void DateRulesFillDTimeAndRejectADateThatDoesNotFit()
        {
            LogParser parser = new LogParser(StreamOf(Log + "2026-12-01 25:00:00 INFO bad hour\n"), LinePattern);
            parser.DateFetchRules(@"^(\S+ \S+) INFO", "yyyy-MM-dd HH:mm:ss", 1, CultureInfo.InvariantCulture);

            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), parser.FetchNext().DTime);
            Assert.Equal(default(DateTime), parser.FetchNext().DTime);
            parser.FetchNext();
            Exception e = Assert.Throws<Exception>(() => parser.FetchNext());
            Assert.Equal("Date parsing error", e.Message);
        }

        [Fact]
        public void LevelRulesFillLevelOrNoneAndRejectAnUnknownLevel()
        {
            LogParser parser = new LogParser(StreamOf(Log + "2026-12-01 10:00:06 WARNING odd\n"), LinePattern);
            parser.LevelFetchRules(@"^\S+ \S+ ([A-Z]+) ", 1);

            Assert.Equal(LOG_LEVEL.INFO, parser.FetchNext().Level);
            Assert.Equal(LOG_LEVEL.WARN, parser.FetchNext().Level);
            Assert.Equal(LOG_LEVEL.NONE, parser.FetchNext().Level);
            Exception e = Assert.Throws<Exception>(() => parser.FetchNext());
            Assert.Equal("Level parsing error", e.Message);
        }

        [Fact]
        public void SkipLinesSkipsHeaderLinesAndStillCountsThem()
        {
            LogParser parser = new LogParser(StreamOf(Log), LinePattern);
            parser.SkipLines(2);

            LogEntry entry = parser.FetchNext();
            Assert.Equal(3, entry.Line);
            Assert.StartsWith("2026-12-01 10:00:02 WARN", entry.Message);
        }

        [Fact]
        public void ResetStartsOverFromTheFirstEntry()
        {
            LogParser parser = new LogParser(StreamOf(Log), LinePattern);
            parser.LevelFetchRules(@"^\S+ \S+ ([A-Z]+) ", 1);
            parser.FetchNext();
            parser.Reset();
            Assert.Equal(0, parser.CurrentLine);

            LogEntry entry = parser.FetchNext();
            Assert.Equal(2, entry.Line);
            Assert.Equal(LOG_LEVEL.INFO, entry.Level);
            while (parser.FetchNext() != null) { }

            // Even after end of input, Reset clears IsEof and the same first entry is read again.
            parser.Reset();
            Assert.False(parser.IsEof);
            Assert.Equal(entry.Message, parser.FetchNext().Message);
            Assert.Equal(3, parser.FetchNext().Line);
        }
    }
}
