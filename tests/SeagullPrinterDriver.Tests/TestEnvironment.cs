using Microsoft.Extensions.Configuration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.PrinterDriver.Tests;

/// <summary>
/// Gives the tests the configuration that Program hands on, and removes the machine-wide files they leave.
/// </summary>
public abstract class TestEnvironment : IDisposable
{
    /// <summary>
    /// The folder of PrintJobs.json, TempPrintJobs.json and the logs.
    /// </summary>
    protected static readonly string NotificationsFolderPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Seagull", "Drivers", "Notifications");

    /// <summary>
    /// The folder of the registry stand-in.
    /// </summary>
    private static readonly string RegistryFolderPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Registry");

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

    private static void Clean()
    {
        if (Directory.Exists(NotificationsFolderPath)) Directory.Delete(NotificationsFolderPath, true);
        if (Directory.Exists(RegistryFolderPath)) Directory.Delete(RegistryFolderPath, true);
    }
}
