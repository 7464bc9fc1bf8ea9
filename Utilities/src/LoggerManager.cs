/*
 * Supplies a single shared Logger whose files go in a fixed subfolder of the machine-wide
 * application data folder, creating that folder whenever it is missing.
 */
using LoggerLibrary;
using System;
using System.IO;

namespace Utilities
{
    public class LoggerManager
    {
        public static String LoggerLocation
        {
            get
            {
                var loggerLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                loggerLocation += "\\CydaLix\\WindowsDesktopClient\\MainLogger\\";

                if (!Directory.Exists(loggerLocation))
                    Directory.CreateDirectory(loggerLocation);

                return loggerLocation;
            }
        }

        private static Logger mainLogger;
        public static Logger GetLogger(int loglevel)
        {
            // Only the first call builds the logger, so its level is kept and the loglevel passed
            // on later calls is ignored.
            return (mainLogger == null)? mainLogger = new Logger((Logger.Level)loglevel, LoggerLocation) : mainLogger;
        }
    }
}
