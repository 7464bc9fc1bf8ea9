/*
 * Buffers log messages in a concurrent queue and writes them in batches to a per-day file under
 * Location. Each public log method checks its flag against LogLevel, then LogMessage enqueues the
 * entry and starts a one-shot timer. Five seconds later WriteMessages drains the whole queue into
 * one file. Dispose flushes whatever is still queued, so a logger that is never disposed can lose
 * its last batch.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Timers;

namespace LoggerLibrary
{
    public class Logger : IDisposable
    {
        #region Level

        /// <summary>
        /// Values combine as bits; On is Error plus Info, and All is Error, Info and Debug without
        /// Trace.
        /// </summary>
        [Flags]
        public enum Level
        {
            None = 0,
            Error = (1 << 0),
            Info = (1 << 1),
            On = Error | Info,
            Debug = (1 << 2),
            Trace = (1 << 3),
            All = Error | Info | Debug
        }

        /// <summary>
        /// Accepts a name such as "Debug" or a comma-separated combination like "Error, Info";
        /// null, empty or unparseable text yields None, which silences every level-checked method
        /// but not ForceLog.
        /// </summary>
        public static Level LevelFromString(string stringLevel)
        {
            if (string.IsNullOrEmpty(stringLevel))
                return Level.None;
            Level level;
            return Enum.TryParse(stringLevel, out level) ? level : Level.None;
        }

        #endregion

        public Level LogLevel { get; }
        public string Location { get; }

        private readonly Timer logTimer;
        private readonly ConcurrentQueue<LogData> loggingQueue = new ConcurrentQueue<LogData>();

        public Logger(Level level, string location)
        {
            LogLevel = level;
            Location = location;

            // With AutoReset off the timer fires once and then disables itself, which lets
            // LogMessage restart it for the next batch.
            logTimer = new Timer
            {
                Interval = 5000,
                Enabled = false,
                AutoReset = false
            };
            logTimer.Elapsed += MessageQueueHandler;

            // Because this is queued unconditionally, the first flush always happens about five
            // seconds after construction.
            ForceLog("Initiating logger at \"{0}\", level = \"{1}\"", Location, LogLevel);
        }

        private void MessageQueueHandler(object sender, ElapsedEventArgs e)
        {
            WriteMessages();
        }

        public void Dispose()
        {
            // The timer is released first, so it does not fire again once the pending messages are
            // written on the calling thread.
            logTimer.Dispose();
            WriteMessages();
        }

        private void WriteMessages()
        {
            if (loggingQueue.Count == 0)
                return;

            if (!Directory.Exists(Location))
            {
                try
                {
                    Directory.CreateDirectory(Location);
                }
                catch
                {
                    // The messages stay queued and are retried on the next flush.
                    return;
                }
            }

            LogData data;
            if (!loggingQueue.TryPeek(out data))
                return;

            // The file is named from the oldest queued entry's date and the whole batch goes into
            // it. For example, entries from 23:59:58 and 00:00:02 both land in the earlier day's
            // file. Append mode keeps earlier batches.
            using (var writer =
                new StreamWriter(
                    $"{Location}\\Log.{data.When.Year:0000}-{data.When.Month:00}-{data.When.Day:00}.log", true))
            {
                while (loggingQueue.Count > 0)
                {
                    LogData logData;
                    if (!loggingQueue.TryDequeue(out logData))
                        continue;
                    // A message logged without arguments is written as it is, braces and all.
                    var text = logData.Args?.Length > 0 ? string.Format(logData.Message, logData.Args) : logData.Message;
                    // The "s" format gives a sortable date-time stamp.
                    var message = $"{logData.When:s} - {logData.Level} - {text}\n";
                    writer.Write(message);
                    writer.Write(Environment.NewLine);
                }
            }
        }

        private void LogMessage(string message, Level level, params object[] args)
        {
            loggingQueue.Enqueue(new LogData {When = DateTime.Now, Level = level, Message = message, Args = args});
            if (!logTimer.Enabled)
                logTimer.Start();
        }

        public void LogInfo(string message, params object[] args)
        {
            // The call passes only when its bit is set, e.g. LogLevel On accepts LogInfo but drops
            // LogDebug.
            if ((LogLevel & Level.Info) > 0)
                LogMessage(message, Level.Info, args);
        }

        public void LogError(string message, params object[] args)
        {
            if ((LogLevel & Level.Error) > 0)
                LogMessage(message, Level.Error, args);
        }

        public void LogDebug(string message, params object[] args)
        {
            if ((LogLevel & Level.Debug) > 0)
                LogMessage(message, Level.Debug, args);
        }

        public void LogTrace(string message, params object[] args)
        {
            if ((LogLevel & Level.Trace) > 0)
                LogMessage(message, Level.Trace, args);
        }

        /// <summary>
        /// Bypasses LogLevel entirely; the entry is tagged None in the file.
        /// </summary>
        public void ForceLog(string message, params object[] args)
        {
            LogMessage(message, Level.None, args);
        }

        private struct LogData
        {
            public DateTime When;
            public Level Level;
            public string Message;
            public object[] Args;
        }
    }
}
