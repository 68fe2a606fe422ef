/*
 * Checks, by reading the print-jobs file back with DataTool.LoadData, that ProcessPrintJobAsync
 * merges jobs from the same program into one entry and starts over when the file is damaged. The
 * base class deletes the program's folders before and after each test, so each test begins with no
 * print-jobs file.
 */
using Seagull.PrinterDriver.Operations;
using Seagull.PrinterDriver.Operations.Utils;
using Seagull.PrinterDriver.Types;

namespace Seagull.PrinterDriver.Tests;

public class LocalDataOperationsTests : TestEnvironment
{
    private readonly LocalDataOperations _localDataOperations;

    public LocalDataOperationsTests()
    {
        var configuration = Configuration();
        _localDataOperations = new LocalDataOperations(new RegistryOperations(configuration), configuration);
    }

    /// <summary>
    /// Builds a job that passes IsValid: a fresh Id so no two calls share one, a Driver and an
    /// Executable. Count keeps its default of 1.
    /// </summary>
    private static PrintJobData Job(string originalFileName, int pages) => new()
    {
        Id = Guid.NewGuid(),
        Driver = new DriverData { Pages = pages },
        Executable = new ExecutableData { OriginalFileName = originalFileName }
    };

    [Fact]
    public async Task ProcessPrintJobAsync_AddsUpIdenticalJobsAndKeepsOthersApart()
    {
        await _localDataOperations.ProcessPrintJobAsync(Job("notepad.exe", 2));
        await _localDataOperations.ProcessPrintJobAsync(Job("notepad.exe", 3));
        await _localDataOperations.ProcessPrintJobAsync(Job("winword.exe", 1));

        var printJobs = DataTool.LoadData<PrintJobData>(_localDataOperations.GetPrintJobsFilePath());
        Assert.Equal(2, printJobs.Count);
        // The two notepad jobs are expected to fold into one entry, with Count 1 + 1 = 2 and Pages
        // 2 + 3 = 5, while winword stays a separate entry with Count 1 and Pages 1.
        Assert.Equal(("notepad.exe", 2, 5), (printJobs[0].Executable!.OriginalFileName, printJobs[0].Count, printJobs[0].Driver!.Pages));
        Assert.Equal(("winword.exe", 1, 1), (printJobs[1].Executable!.OriginalFileName, printJobs[1].Count, printJobs[1].Driver!.Pages));
    }

    [Fact]
    public async Task ProcessPrintJobAsync_ReinitialisesADamagedFile()
    {
        // Text that is not valid JSON. After one job the file is expected to hold only that job
        // with Count 1, so nothing of the damaged contents survives.
        File.WriteAllText(_localDataOperations.GetPrintJobsFilePath(), "[{ damaged");

        await _localDataOperations.ProcessPrintJobAsync(Job("notepad.exe", 2));

        var printJob = Assert.Single(DataTool.LoadData<PrintJobData>(_localDataOperations.GetPrintJobsFilePath()));
        Assert.Equal(("notepad.exe", 1, 2), (printJob.Executable!.OriginalFileName, printJob.Count, printJob.Driver!.Pages));
    }
}
