/*
 * Contract for local data access: telemetry activation, paths to the logs, print-job and temporary
 * print-job files, RAM details, and async reading and processing of print jobs.
 */
using Seagull.PrinterDriver.Types;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Seagull.PrinterDriver.Operations.Interfaces;

public interface ILocalDataOperations
{
    Task<bool> TelemetryIsActiveAsync();
    Task CreateTempPrintJobs();
    string GetLogsFolderPath();
    Task<IEnumerable<PrintJobData>> GetPrintJobsAsync();
    string GetPrintJobsFilePath();
    string GetRAM();
    string GetTempPrintJobsFilePath();
    Task ProcessPrintJobAsync(PrintJobData job);
    Task<bool> TempPrintJobFileExistsWithData();
    
}
