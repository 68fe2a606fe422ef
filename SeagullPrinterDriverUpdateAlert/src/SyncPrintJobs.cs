/*
 * Runs as a hosted background loop that every 15 seconds checks whether telemetry is on and the
 * cloud layer reports a sync is due, then pushes print-job data to the cloud. SyncData rebuilds
 * the temporary print-job file, reads the retry delay and retry period from the registry, and
 * returns early if the last recorded sync is less than one delay ago. It makes one direct attempt,
 * then falls back to a Polly retry policy that counts both exceptions and false results as
 * failures. A successful sync, or a failed one once the retry period has run out, deletes the
 * temporary file and stores the current time as the last sync date.
 */
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Seagull.PrinterDriver.CustomLogger;
using Seagull.PrinterDriver.Operations;
using Seagull.PrinterDriver.Operations.Interfaces;
using Seagull.PrinterDriver.Operations.Utils;
using Seagull.PrinterDriver.Types;
using Polly;
using Polly.Retry;

namespace Seagull.PrinterDriver.UpdateAlert;

public class SyncPrintJobs : BackgroundService
{
    private readonly IRegistryOperations _registryOperations;
    private readonly ILocalDataOperations _localDataOperations;
    private readonly ICloudOperations _cloudOperations;
    /// <summary>
    /// Both paths are resolved once at construction. The main file is emptied only after a sync
    /// that succeeds through the retry policy, and the temporary file is removed after any success
    /// or once the retry period expires.
    /// </summary>
    private readonly string _printJobsFilePath; 
    private readonly string _tempPrintJobsFilePath; 
    
    private readonly ILogger _logger;

    public SyncPrintJobs(IRegistryOperations registryOperations,
        ILocalDataOperations localDataOperations,
        ICloudOperations cloudOperations,
        IConfiguration configuration)
    {
        _registryOperations = registryOperations;
        _localDataOperations = localDataOperations;
        _cloudOperations = cloudOperations;

        _printJobsFilePath = _localDataOperations.GetPrintJobsFilePath();
        _tempPrintJobsFilePath = _localDataOperations.GetTempPrintJobsFilePath();
        _logger = new Logger(configuration, "SyncPrintJobs");
        
        _logger.Debug("Starting service Syhnc Process");
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
           // Telemetry is checked again on every pass, so turning it off stops further syncs
           // without restarting the service.
           var telemetryIsActive = await _localDataOperations.TelemetryIsActiveAsync();
            if (telemetryIsActive && _cloudOperations.ItsTimeToSync())
            {
                await SyncData(stoppingToken);
            }

            // Passing the token lets shutdown end the wait at once, and the cancellation exception
            // ends the loop.
            await Task.Delay(TimeSpan.FromSeconds(15), stoppingToken); // Espera de 15 segundos para revisar nuevamente
        }
    }

    public async Task SyncData(CancellationToken stoppingToken)
    {
        _logger.Debug("Starting Sync Data");
        //reescribe or create temporary file
        await _localDataOperations.CreateTempPrintJobs();

        // Fetch retry configuration values from the registry
        int? maxRetryPeriod = _registryOperations.GetMaxRetryPeriod();
        int? retryDelay = _registryOperations.GetRetryDelay();

        // Registry values are in seconds.
        int maxRetryPeriodValue = maxRetryPeriod ?? 604800;  // Default to 7 days
        int retryDelayValue = retryDelay ?? 3600;    // Default to 1 hour
        _logger.Debug($"Using Max Retry Period: {maxRetryPeriodValue} seconds, Retry Delay: {retryDelayValue} seconds");

        // Calculate the number of retries based on the configured retry delay and max period
        int maxRetries = maxRetryPeriodValue / retryDelayValue;

        // Integer division drops the remainder: the defaults give 604800 / 3600 = 168 retries, and
        // 7000 / 3600 gives 1.
        _logger.Debug($"Max number of Retries: {maxRetries} for a period of {maxRetryPeriodValue} seconds " +
                           $"with a delay of {retryDelayValue} seconds between attempts");
        // Check if a retry is within the allowed retry period
        DateTime? lastSupposedSyncDate = _registryOperations.GetLastSync();
        // Example: with a last sync at 10:00 and a 3600-second delay, any call before 11:00
        // returns here. The temporary file has already been rebuilt at this point, and no last
        // sync date means the attempt goes ahead.
        if (lastSupposedSyncDate.HasValue && DateTime.Now < lastSupposedSyncDate.Value.AddSeconds(retryDelayValue))
        {
            // If it's not time to retry yet, exit the sync method
            return;
        }

        // Define the retry policy based on the retry configuration
        var retryPolicy = Policy
            .Handle<Exception>()
            .OrResult<bool>(result => result == false)
            .WaitAndRetryAsync(
                retryCount: maxRetries,  // Number of retries calculated based on retry period and delay
                sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(retryDelayValue),
                onRetry: (outcome, timeSpan, attempt, context) =>
                {
                    // The exception is null when the failure came from a false result and not from
                    // a thrown exception.
                    if (outcome.Exception != null)
                    {
                        _logger.Debug($"*** Retrying in {timeSpan.TotalSeconds} seconds due to: " +
                            $"{outcome.Exception.Message}. Attempt {attempt} of {maxRetries} " +
                            $"for the period of {maxRetryPeriodValue} seconds.");
                    }
                    else
                    {
                        _logger.Debug($"*** Retrying in {timeSpan.TotalSeconds} seconds. Attempt {attempt} " +
                            $"of {maxRetries} for the period of {maxRetryPeriodValue} seconds.");
                    }
                });

        _logger.Debug("First attempt to sync data with the cloud.");
        // This attempt is outside the policy, so a full failure makes maxRetries + 2 calls in
        // total.
        bool success = await _cloudOperations.SyncDataAsync(); 

        if (!success)
        {
            _logger.Debug("First attempt failed. Triggering retry policy.");

            // Apply retry policy if the first attempt fails
            success = await retryPolicy.ExecuteAsync(async () =>
            {
                _logger.Debug("Retrying sync with the cloud.");
                // The policy keeps this method running for up to maxRetries waits of
                // retryDelayValue each, so the outer loop does not check again until it returns.
                return await _cloudOperations.SyncDataAsync(); // Retry logic
            });

            // Check if all retries have been exhausted and the retry period has passed
            if (!success)
            {
                _logger.Debug($"All retry attempts failed. Checking for {maxRetryPeriodValue} seconds limit.");
                DateTime? lastSyncDate = _registryOperations.GetLastSync();
                // With no stored last sync date, a failed run deletes nothing and stamps no date,
                // so the next due sync tries again.
                if (lastSyncDate.HasValue && DateTime.Now >= lastSyncDate.Value.AddSeconds(maxRetryPeriodValue))
                {
                    _logger.Debug($"The {maxRetryPeriodValue} seconds period have passed without a successful sync." +
                        $" Deleting temporary print job data file.");
                    await DataTool.DeleteFileAsync(_tempPrintJobsFilePath);
                    // Stamping the current time starts a new delay window, which the check near
                    // the top of SyncData uses on the next call.
                    _registryOperations.CreateOrUpdateLastSyncDate(DateTime.Now);
                }
            }
            else
            {
                _logger.Debug("Data successfully synced with the cloud after retries.");
                // The main print-jobs file is overwritten with an empty list before the temporary
                // file is removed.
                await DataTool.SaveDataAsync(_printJobsFilePath,new List<PrintJobData>());
                await DataTool.DeleteFileAsync(_tempPrintJobsFilePath);
                _registryOperations.CreateOrUpdateLastSyncDate(DateTime.Now);
            }
        }
        else
        {
            _logger.Debug("Data successfully synced with the cloud on the first attempt.");
            // On a first-attempt success only the temporary file is deleted, and the main
            // print-jobs file is left as it is.
            await DataTool.DeleteFileAsync(_tempPrintJobsFilePath);
            _registryOperations.CreateOrUpdateLastSyncDate(DateTime.Now);
        }
        _logger.Debug("Sync process finished.");
    }
}
