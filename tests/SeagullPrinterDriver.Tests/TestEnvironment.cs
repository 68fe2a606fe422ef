using Microsoft.Extensions.Configuration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.PrinterDriver.Tests;

/// <summary>
/// Gives the tests the configuration that Program hands on, and removes the machine-wide files they leave.
/// </summary>
public abstract class TestEnvironment : IDisposable
{
    private static readonly string CommonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

    /// <summary>
    /// The folder of PrintJobs.json, TempPrintJobs.json and the logs.
    /// </summary>
    protected static readonly string NotificationsFolderPath = Path.Combine(CommonApplicationData, "Seagull", "Drivers", "Notifications");

    /// <summary>
    /// Starts each test without files left by another.
    /// </summary>
    protected TestEnvironment() => Clean();

    /// <summary>
    /// The logging settings that appsettings.json holds, with file logging on.
    /// </summary>
    protected static IConfiguration Configuration(string logLevel = "Debug") => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Logging:EnableFileLogging"] = "true",
            ["Logging:LogLevel"] = logLevel
        })
        .Build();

    /// <inheritdoc/>
    public virtual void Dispose() => Clean();

    /// <summary>
    /// Runs before and after each test. This holds only because the assembly turns off test
    /// parallelization, so one test's cleanup never deletes files another test is using.
    /// </summary>
    private static void Clean()
    {
        // the program's folder and the registry stand-in's
        foreach (string folder in new[] { "Seagull", "Registry" })
        {
            string folderPath = Path.Combine(CommonApplicationData, folder);
            // Directory.Delete throws on a missing folder, hence the Exists check. Passing true
            // also removes every file and subfolder inside.
            if (Directory.Exists(folderPath)) Directory.Delete(folderPath, true);
        }
    }
}
