/*
 * Drives PrintJobQueueProcessor end to end: it is started like a hosted service, jobs are written
 * to its named pipe as the driver would write them, and the print-jobs file is polled for the
 * result. One test sends two valid jobs around an invalid message, and the other turns telemetry
 * off in the registry and expects nothing stored.
 */
using System.IO.Pipes;
using Seagull.PrinterDriver.Operations;
using Seagull.PrinterDriver.Operations.Utils;
using Seagull.PrinterDriver.Types;
using Seagull.PrinterDriver.UpdateAlert;

namespace Seagull.PrinterDriver.Tests;

public class PrintJobQueueProcessorTests : TestEnvironment
{
    private readonly RegistryOperations _registryOperations;
    private readonly LocalDataOperations _localDataOperations;
    private readonly PrintJobQueueProcessor _processor;

    public PrintJobQueueProcessorTests()
    {
        var configuration = Configuration();
        _registryOperations = new RegistryOperations(configuration);
        _localDataOperations = new LocalDataOperations(_registryOperations, configuration);
        _processor = new PrintJobQueueProcessor(_localDataOperations, configuration);
    }

    /// <summary>
    /// Each call opens its own connection, writes the whole text and closes the pipe on dispose, so
    /// one message is one connection. ConnectAsync fails if no server instance accepts within 5000
    /// ms.
    /// </summary>
    private static async Task SendAsync(string printJob)
    {
        using var pipe = new NamedPipeClientStream(".", "7AB98EA0-9289-454C-B6A3-C71992829F84", PipeDirection.Out);
        await pipe.ConnectAsync(5000);
        using var writer = new StreamWriter(pipe);
        await writer.WriteAsync(printJob);
    }

    /// <summary>
    /// The pages value is inserted as it is, so Job(2) gives the JSON number 2 and Job("\"3\"")
    /// gives the quoted string "3", which checks that a numeric string is accepted for Pages.
    /// </summary>
    private static string Job(object pages) =>
        $"{{\"Id\":\"{Guid.NewGuid()}\",\"Driver\":{{\"Pages\":{pages}}},\"Executable\":{{\"OriginalFileName\":\"notepad.exe\"}}}}";

    [Fact]
    public async Task ReceivedJobs_LandInPrintJobsAddedUp_AndInvalidInputIsDropped()
    {
        await _processor.StartAsync(CancellationToken.None);
        await SendAsync(Job(2));
        await SendAsync("not a print job");
        await SendAsync(Job("\"3\""));

        List<PrintJobData> printJobs = [];
        // Polls up to 50 times at 100 ms intervals, about five seconds in all, until the first
        // entry's Count reaches 2, because the jobs are handled after SendAsync has returned.
        for (int i = 0; i < 50 && printJobs.FirstOrDefault()?.Count != 2; i++)
        {
            await Task.Delay(100);
            if (File.Exists(_localDataOperations.GetPrintJobsFilePath()))
                printJobs = DataTool.LoadData<PrintJobData>(_localDataOperations.GetPrintJobsFilePath());
        }
        await _processor.StopAsync(CancellationToken.None);

        var printJob = Assert.Single(printJobs);
        // Count 2 and Pages 2 + 3 = 5 show that both valid jobs were merged and that the invalid
        // message added nothing.
        Assert.Equal((2, 5), (printJob.Count, printJob.Driver!.Pages));
        Assert.DoesNotContain("not a print job", File.ReadAllText(_localDataOperations.GetPrintJobsFilePath()));
    }

    [Fact]
    public async Task ReceivedJobs_AreNotKeptWhileTelemetryIsOff()
    {
        // "0" is the only Telemetry value that RegistryOperationsTests shows turning telemetry
        // off.
        _registryOperations.SetRegistryValues("Software\\Seagull Scientific\\Common", "Telemetry", "0");
        await _processor.StartAsync(CancellationToken.None);

        // the service closes the pipe without reading it, so the write may find it broken
        await Record.ExceptionAsync(() => SendAsync(Job(2)));
        // Gives a job time to reach the file if it were kept, so the absence checked below means
        // something.
        await Task.Delay(1000);
        await _processor.StopAsync(CancellationToken.None);

        Assert.False(File.Exists(_localDataOperations.GetPrintJobsFilePath()));
    }
}
