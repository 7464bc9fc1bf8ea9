using System;
using System.IO;
using System.Timers;
using System.Diagnostics;
using System.Collections.Generic;

namespace LoggerLibrary
{
    public class Logger : IDisposable
    {
        /// <summary>
        /// On is Error plus Info; All adds Debug. Each Log method tests only its own bit, so None
        /// writes nothing.
        /// </summary>
        [Flags]
        public enum Level { None = 0, Error = 0x01, Info = 0x02, On = 0x03, Debug = 0x04, All = 0x07 };

        public Level LogLevel { get; private set; }
        public string Location { get; private set; }

        private void QueueMessage(LogData data)
        {
            lock (MessageQueue)
            {
                MessageQueue.Enqueue(data);
            }
        }

        private readonly Queue<LogData> MessageQueue = new Queue<LogData>();
        /// <summary>
        /// Args are kept and formatted only when written, so objects passed in are read at that
        /// later time.
        /// </summary>
        private struct LogData { public DateTime When; public Level Level; public string Message; public object[] Args; };
        private const int LOG_THRESHOLD = 10;
        private Timer queueHandler;

        public Logger(Level level, string location)
        {
            LogLevel = level;       // store log level
            Location = location;    // store location parameter

            // AutoReset is false, so one timer run writes everything queued since the first
            // message; the next message after that run starts the timer again.
            queueHandler = new Timer()
            {
                Interval = 5000,
                Enabled = false,
                AutoReset = false
            };

            // attach an event handler to the timer
            queueHandler.Elapsed += MessageQueueHandler;
        }

        private void MessageQueueHandler(object sender, ElapsedEventArgs e)
        {
            WriteMessages();
        }

        /// <summary>
        /// The timer is released here, so it does not fire after Dispose.
        /// </summary>
        public void Dispose()
        {
            queueHandler.Dispose();

            // wait until no other thread is accessing the queue
            lock (MessageQueue)
            {
                WriteMessages();
            }
        }

        private void WriteMessages()
        {
            // if there are no log entries, don't try open the log file
            if (MessageQueue.Count == 0)
                return;

            DateTime when;
            // All queue reads and dequeues below happen under this lock, so messages queued
            // meanwhile wait until the whole batch is written. The count check above runs outside
            // it, so it only skips the file open when nothing is queued.
            lock (MessageQueue)
            {
                // get the time of the first log entry so that we can open the appropriate log file
                when = MessageQueue.Peek().When;

                // make sure the directory exists
                if (!Directory.Exists(Location))
                {
                    try
                    {
                        Directory.CreateDirectory(Location);
                    }
                    catch
                    {
                        // can't create directory, so the messages stay queued
                        return;
                    }
                }

                // make name of log file
                var filename = string.Format(@"{0}\Log.{1:0000}-{2:00}-{3:00}.log", Location, when.Year, when.Month, when.Day);

                // open the log file for append
                using (StreamWriter file = new StreamWriter(filename, true))
                {
                    // If formatting throws, the exception leaves the loop and the remaining
                    // messages stay queued.
                    while (MessageQueue.Count > 0)
                    {
                        // get the next message to log
                        var data = MessageQueue.Dequeue();

                        // get the timestamp of the log entry
                        when = data.When;

                        // format the log entry; a message logged without arguments is written as it is
                        string message = string.Format("{0:00}:{1:00}:{2:00} - {3} - {4}\n", when.Hour, when.Minute, when.Second, data.Level, data.Args?.Length > 0 ? string.Format(data.Message, data.Args) : data.Message);

                        // write the log entry to the log file
                        file.Write(message);
                    }
                }
            }
        }

        private void LogMessage(string message, Level level, params object[] args)
        {
            // record the log time
            DateTime now = DateTime.Now;

            // queue the log message for recording
            QueueMessage(new LogData()
            {
                When = now,
                Level = level,
                Message = message,
                Args = args
            });

            // check that the timer has been enabled
            if (!queueHandler.Enabled)
            {
                // start the timer
                queueHandler.Start();
            }
        }

        public void LogInfo(string message, params object[] args)
        {
            if ((LogLevel & Level.Info) != 0)
                LogMessage(message, Level.Info, args);
        }

        public void LogError(string message, params object[] args)
        {
            if ((LogLevel & Level.Error) != 0)
                LogMessage(message, Level.Error, args);
        }

        public void LogDebug(string message, params object[] args)
        {
            if ((LogLevel & Level.Debug) != 0)
                LogMessage(message, Level.Debug, args);
        }
    }
}
