/*
 * Splits a text stream into log entries: a line matching LineMatchPattern opens an entry, and
 * every following non-matching line joins its message until the next matching line. A constructor
 * or Load sets the source, DateFetchRules and LevelFetchRules optionally say how timestamp and
 * level are taken from the opening line, and FetchNext is then called until it returns null.
 * Reading goes line by line through a StreamReader that leaves the stream open. The header line
 * that ends one entry is held over so the next FetchNext starts from it.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;

namespace LogAnalyzer
{
    public class LogParser : IDisposable
    {
        public string LineMatchPattern { get; private set; }
        public string DateMatchPattern { get; private set; }
        public string LevelMatchPattern { get; private set; }

        public int DateCapturingGroup { get; private set; }
        public int LevelCapturingGroup { get; private set; }

        public string DateTimeFormat { get; private set; }
        public CultureInfo DateCultureInfo { get; private set; }

        private StreamReader sr;
        private FileStream fileStream;
        /// <summary>
        /// Last line read; after FetchNext stops at a new header it still holds that header.
        /// </summary>
        private string line;

        private bool includeMatchDate;
        private bool includeMatchLevel;
        /// <summary>
        /// True when line already holds the next entry's opening line, so FetchNext must use it
        /// instead of reading.
        /// </summary>
        private bool isNextEntryFound;

        public Stream Stream { get; private set; }

        /// <summary>
        /// Count of lines read so far, so right after a read it is the 1-based number of line.
        /// </summary>
        public int CurrentLine { get; private set; }
        public bool IsEof { get; private set; }

        public LogParser(string file, string lineMatchPattern)
        {
            Load(file, lineMatchPattern);
        }

        public LogParser(Stream stream, string lineMatchPattern)
        {
            Load(stream, lineMatchPattern);
        }

        private void Init(Stream stream, string lineMatchPattern)
        {
            this.Stream = stream;
            this.LineMatchPattern = lineMatchPattern;
            this.isNextEntryFound = false;
            this.IsEof = false;
            this.CurrentLine = 0;
            // leaveOpen keeps the stream usable after this reader is closed at end of input or by
            // Reset.
            this.sr = new StreamReader(stream, leaveOpen: true);
        }

        private bool ReadNextLine()
        {
            line = sr.ReadLine();
            if (line == null)
            {
                this.IsEof = true;
                // At end of input the reader is closed and dropped; IsEof then makes FetchNext
                // return null at once.
                sr.Close();
                sr = null;
            }
            else
            {
                this.CurrentLine++;
            }
            return !this.IsEof;
        }

        public void Reset()
        {
            if (sr != null) sr.Close();
            // Needs a seekable stream. Date and level rules survive because Init does not touch
            // them.
            this.Stream.Seek(0, SeekOrigin.Begin);

            Init(this.Stream, this.LineMatchPattern);
        }

        public void Load(string file, string lineMatchPattern)
        {
            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);

            Load(fs, lineMatchPattern);
            // Set only after Load(fs), whose Dispose would otherwise close this new file.
            this.fileStream = fs;
        }

        public void Load(Stream stream, string lineMatchPattern)
        {
            // Closes a file opened by an earlier Load(file) before switching source.
            Dispose();
            Init(stream, lineMatchPattern);
        }

        // closes the file opened by Load(file); a stream given by the caller stays open
        public void Dispose()
        {
            if (fileStream != null) fileStream.Close();
        }

        public void DateFetchRules(string dateMatchPattern, string dateTimeFormat, int dateCapturingGroup = 0, CultureInfo dateCultureInfo = null)
        {
            this.DateMatchPattern = dateMatchPattern;
            this.DateCapturingGroup = dateCapturingGroup;
            this.DateTimeFormat = dateTimeFormat;
            this.DateCultureInfo = dateCultureInfo == null ? CultureInfo.CurrentCulture : dateCultureInfo;

            // Date extraction is on if either the pattern or the format is given.
            this.includeMatchDate = !string.IsNullOrEmpty(dateMatchPattern) || !string.IsNullOrEmpty(dateTimeFormat);
        }

        public void LevelFetchRules(string levelMatchPattern, int levelCapturingGroup = 0)
        {
            this.LevelMatchPattern = levelMatchPattern;
            this.LevelCapturingGroup = levelCapturingGroup;

            this.includeMatchLevel = !string.IsNullOrEmpty(levelMatchPattern);
        }

        public void SkipLines(int line)
        {
            // Reads up to line lines, stopping early at end of input; zero or negative skips
            // nothing. Skipped lines still count in CurrentLine.
            while (--line >= 0)
            {
                if (!ReadNextLine()) break;
            }
        }

        public LogEntry FetchNext()
        {
            LogEntry le = null;

            if (this.IsEof) return null;

            StringBuilder sb = new StringBuilder();
            bool scanning = true;
            bool entryFound = false;

            while (scanning)
            {
                // Reuse the held-over header instead of reading a new line.
                if (!isNextEntryFound)
                    scanning = ReadNextLine();
                else
                    isNextEntryFound = false;

                if (scanning)
                {
                    Match m = Regex.Match(line, LineMatchPattern);
                    // last interesting entry found exiting from while loop
                    isNextEntryFound = m.Success && entryFound;
                    if (isNextEntryFound)
                        scanning = false;

                    if (m.Success && !entryFound && !isNextEntryFound)
                    {
                        entryFound = true;
                        
                        le = new LogEntry();

                        le.Level = LOG_LEVEL.NONE;
                        le.Line = CurrentLine;

                        if (includeMatchDate)
                        {
                            m = Regex.Match(line, DateMatchPattern);
                            if (m.Success)
                            {
                                try
                                {
                                    // Taken from the entry's first line only; group 0 is the whole
                                    // match. No match leaves DTime at its default, a parse failure
                                    // throws.
                                    le.DTime = DateTime.ParseExact(m.Groups[DateCapturingGroup].Value, DateTimeFormat, DateCultureInfo);
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Date parsing error", e);
                                }
                            }
                        }
                        if (includeMatchLevel)
                        {
                            m = Regex.Match(line, LevelMatchPattern);
                            if (m.Success)
                            {
                                try
                                {
                                    // The captured text must name a LOG_LEVEL member
                                    // (case-sensitive) or hold a number, otherwise Enum.Parse
                                    // throws.
                                    le.Level = (LOG_LEVEL)Enum.Parse(typeof(LOG_LEVEL), m.Groups[LevelCapturingGroup].Value);
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Level parsing error", e); 
                                }
                            }
                        }
                    }
                }

                // line is null at end of input, so nothing is appended then.
                if (entryFound && !isNextEntryFound && line != null)
                {
                    sb.Append(line);
                    sb.Append(Environment.NewLine);
                }
            }

            // If input ended before any matching line, le stays null and null is returned.
            if (entryFound) le.Message = sb.ToString();

            return le;
        }
    }
}
