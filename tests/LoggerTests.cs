/*
 * Tests Logger's level filtering and its file output, and how LevelFromString parses level names.
 */
using System;
using System.IO;
using LoggerLibrary;
using Xunit;

namespace LibraryTests
{
    public class LoggerTests
    {
        [Fact]
        public void OnlyEnabledLevelsReachTheDaysFileOnDispose()
        {
            var location = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Level is a set of flags: Error | Trace enables only those two, so the Info and Debug
            // calls below must write nothing.
            var logger = new Logger(Logger.Level.Error | Logger.Level.Trace, location);
            // Text from outside, such as an exception's, may hold braces; it is logged without arguments.
            logger.LogError("outside text {not a format}");
            logger.LogError("kept {0}", 1);
            logger.LogTrace("traced");
            logger.LogInfo("dropped info");
            logger.LogDebug("dropped debug");
            // The file is read only after Dispose, because the test expects the entries to be
            // there by then.
            logger.Dispose();

            // The logger names its file the Windows way, Location + "\Log.yyyy-MM-dd.log".
            var text = File.ReadAllText($"{location}\\Log.{DateTime.Now:yyyy-MM-dd}.log");
            Assert.Contains(" - Error - outside text {not a format}", text);
            Assert.Contains(" - Error - kept 1", text);
            Assert.Contains(" - Trace - traced", text);
            Assert.DoesNotContain("dropped", text);
        }

        [Fact]
        public void LevelFromStringReadsNamesCombinationsAndNothingElse()
        {
            Assert.Equal(Logger.Level.Debug, Logger.LevelFromString("Debug"));
            // A list separated by a comma and a space yields the OR of the named levels.
            Assert.Equal(Logger.Level.Error | Logger.Level.Debug, Logger.LevelFromString("Error, Debug"));
            // An unknown name or an empty string gives None rather than an exception.
            Assert.Equal(Logger.Level.None, Logger.LevelFromString("verbose"));
            Assert.Equal(Logger.Level.None, Logger.LevelFromString(""));
        }
    }
}
