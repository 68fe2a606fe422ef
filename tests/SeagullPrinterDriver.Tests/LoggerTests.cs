/*
 * Checks that a Debug entry reaches the log file named after the component name given to Logger
 * when LogLevel is Debug, and does not reach it when LogLevel is Error.
 */
using Seagull.PrinterDriver.CustomLogger;

namespace Seagull.PrinterDriver.Tests;

public class LoggerTests : TestEnvironment
{
    [Theory]
    [InlineData("Debug", true)]
    [InlineData("Error", false)]
    public void Debug_IsWrittenToTheComponentFileOnlyWhenLogLevelLetsItThrough(string logLevel, bool written)
    {
        var logger = new Logger(Configuration(logLevel), "LoggerTests");

        logger.Debug("a debug entry");

        string logFilePath = Path.Combine(NotificationsFolderPath, "Logs", "LoggerTests.txt");
        Assert.Equal(written, File.Exists(logFilePath) && File.ReadAllText(logFilePath).Contains("[Debug] a debug entry"));
    }
}
