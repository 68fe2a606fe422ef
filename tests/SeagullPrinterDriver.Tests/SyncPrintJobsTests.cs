/*
 * Runs SyncPrintJobs against a local HttpListener that records each request's method and body and
 * answers with the status held in _answer. The TelemetryURLOverride registry value points the code
 * at that listener. Each test stores a job through LocalDataOperations and moves the last sync
 * date back, then calls SyncData or ItsTimeToSync. It then checks the request, the retries, the
 * temp file and the last sync date.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Seagull.PrinterDriver.Operations;
using Seagull.PrinterDriver.Types;
using Seagull.PrinterDriver.UpdateAlert;

namespace Seagull.PrinterDriver.Tests;

public class SyncPrintJobsTests : TestEnvironment
{
    private const string NotificationsKey = "Software\\Seagull Scientific\\Drivers\\Notifications";
    private readonly RegistryOperations _registryOperations;
    private readonly LocalDataOperations _localDataOperations;
    private readonly CloudOperations _cloudOperations;
    private readonly SyncPrintJobs _syncPrintJobs;
    private readonly HttpListener _listener = new();
    /// <summary>
    /// Filled by AnswerAsync on its own task, which adds to it under a lock on the list.
    /// </summary>
    private readonly List<(string Method, string Body)> _requests = [];
    /// <summary>
    /// The status that every request is answered with. A test sets it before syncing to make each
    /// post fail.
    /// </summary>
    private HttpStatusCode _answer = HttpStatusCode.OK;

    public SyncPrintJobsTests()
    {
        var configuration = Configuration();
        _registryOperations = new RegistryOperations(configuration);
        _localDataOperations = new LocalDataOperations(_registryOperations, configuration);
        _cloudOperations = new CloudOperations(_localDataOperations, _registryOperations, configuration);
        _syncPrintJobs = new SyncPrintJobs(_registryOperations, _localDataOperations, _cloudOperations, configuration);

        // Binding to port 0 lets the system pick a free loopback port. The TcpListener is stopped
        // at once so that HttpListener can take that port for its prefix.
        var freePort = new TcpListener(IPAddress.Loopback, 0);
        freePort.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)freePort.LocalEndpoint).Port}/telemetry/";
        freePort.Stop();
        _listener.Prefixes.Add(url);
        _listener.Start();
        // Runs in the background for the rest of the test; the task is discarded and never
        // awaited.
        _ = AnswerAsync();
        _registryOperations.SetRegistryValues(NotificationsKey, "TelemetryURLOverride", url);
    }

    /// <summary>
    /// Serves one request at a time until the listener stops. The catch filter swallows exceptions
    /// only once IsListening is false, which is the case when Dispose has stopped the listener.
    /// </summary>
    private async Task AnswerAsync()
    {
        try
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                using var reader = new StreamReader(context.Request.InputStream);
                string body = await reader.ReadToEndAsync();
                lock (_requests) _requests.Add((context.Request.HttpMethod, body));
                context.Response.StatusCode = (int)_answer;
                context.Response.Close();
            }
        }
        catch (Exception) when (!_listener.IsListening)
        {
        }
    }

    public override void Dispose()
    {
        // Stopping the listener also ends the AnswerAsync loop before the base class deletes the
        // folders.
        _listener.Stop();
        base.Dispose();
    }

    private Task StorePrintJobAsync() => _localDataOperations.ProcessPrintJobAsync(new PrintJobData
    {
        Id = Guid.NewGuid(),
        Driver = new DriverData { Pages = 4 },
        Executable = new ExecutableData { OriginalFileName = "notepad.exe" }
    });

    /// <summary>
    /// After a sync, whether it succeeded or gave up, the temp jobs file is expected to be gone and
    /// the last sync date to fall within the past minute.
    /// </summary>
    private void AssertTempDataDroppedAndLastSyncNow()
    {
        Assert.False(File.Exists(_localDataOperations.GetTempPrintJobsFilePath()));
        Assert.InRange(_registryOperations.GetLastSync()!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
    }

    [Fact]
    public async Task SyncData_PostsTheMachineDataWithTheStoredJobs()
    {
        // Registers a driver under the Version-3 drivers key. The posted Printers list is expected
        // to hold that key's name, "Seagull Driver".
        _registryOperations.SetRegistryValues(
            @"SYSTEM\CurrentControlSet\Control\Print\Environments\Windows x64\Drivers\Version-3\Seagull Driver", "Driver", "seagull.dll");
        // A last sync eight days ago is past the seven-day default frequency, so the sync is due.
        _registryOperations.CreateOrUpdateLastSyncDate(DateTime.Now.AddDays(-8));
        await StorePrintJobAsync();

        await _syncPrintJobs.SyncData(CancellationToken.None);

        var (method, body) = Assert.Single(_requests);
        Assert.Equal("POST", method);
        var machineData = JsonSerializer.Deserialize(body, JsonContext.Default.MachineData)!;
        Assert.Equal(_registryOperations.GetMachineId(), machineData.MachineId);
        Assert.Equal(["Seagull Driver"], machineData.Printers!);
        var printJob = Assert.Single(machineData.PrintJobs!);
        Assert.Equal(("notepad.exe", 4), (printJob.Executable!.OriginalFileName, printJob.Driver!.Pages));
        AssertTempDataDroppedAndLastSyncNow();
    }

    [Fact]
    public async Task SyncData_RetriesThenGivesUpAfterTheMaxRetryPeriod()
    {
        // Every post is answered with 500, so each attempt fails.
        _answer = HttpStatusCode.InternalServerError;
        // With RetryDelay 1 and MaxRetryPeriod 2, the count below is 1 + 1 + 2 / 1 = 4 requests.
        _registryOperations.SetRegistryValues(NotificationsKey, "RetryDelay", "1");
        _registryOperations.SetRegistryValues(NotificationsKey, "MaxRetryPeriod", "2");
        _registryOperations.CreateOrUpdateLastSyncDate(DateTime.Now.AddDays(-8));
        await StorePrintJobAsync();

        await _syncPrintJobs.SyncData(CancellationToken.None);

        // the first attempt, then the retry policy's own attempt and its MaxRetryPeriod / RetryDelay retries
        Assert.Equal(4, _requests.Count);
        // The sync also counts as done after it gives up.
        AssertTempDataDroppedAndLastSyncNow();
    }

    [Theory]
    [InlineData(-60, false, true)]
    [InlineData(0, false, false)]
    [InlineData(0, true, true)]
    public async Task ItsTimeToSync_AfterTheFrequencyOrWithTempData(int lastSyncSeconds, bool tempData, bool expected)
    {
        // With a 30-second frequency, a sync 60 seconds ago is due. A sync just now is due only in
        // the case that also has temp data.
        _registryOperations.SetRegistryValues(NotificationsKey, "Frequency", "30");
        _registryOperations.CreateOrUpdateLastSyncDate(DateTime.Now.AddSeconds(lastSyncSeconds));
        if (tempData)
        {
            await StorePrintJobAsync();
            // Stores a job and calls CreateTempPrintJobs so that temp data exists. The third case
            // expects that alone to make the sync due.
            await _localDataOperations.CreateTempPrintJobs();
        }

        Assert.Equal(expected, _cloudOperations.ItsTimeToSync());
    }
}
