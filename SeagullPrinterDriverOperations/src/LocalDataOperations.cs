using Microsoft.Extensions.Configuration;
using Seagull.PrinterDriver.CustomLogger;
using Seagull.PrinterDriver.Operations.Interfaces;
using Seagull.PrinterDriver.Operations.Utils;
using Seagull.PrinterDriver.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Seagull.PrinterDriver.Operations;

/// <summary>
/// Handles local data operations such as managing notifications, print jobs, and logs.
/// This class is responsible for reading and writing data locally, such as saving print jobs and managing log folders.
/// </summary>
public class LocalDataOperations : ILocalDataOperations
    {
        private readonly IRegistryOperations _registryOperations;
        private readonly string _notificationsFolderPath;
        private readonly string _printJobsFilePath;
        private readonly string _tempPrintJobsFilePath;
        private readonly string _notificationsFilePath;
        private readonly string _logsFolderPath;
        private readonly Seagull.PrinterDriver.CustomLogger.ILogger _logger;
        private readonly Validators _validators;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalDataOperations"/> class.
        /// </summary>
        /// <param name="registryOperations">The registry operations handler, responsible for managing registry-based settings and configurations.</param>
        public LocalDataOperations(IRegistryOperations registryOperations, IConfiguration configuration)
        {
            _registryOperations = registryOperations;
            string specialFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); 
            _notificationsFolderPath = Path.Combine(specialFolder, "Seagull", "Drivers", "Notifications");
            // The Notifications folder is created up front because every file path below lives in
            // it. The Logs subfolder is not created here.
            if (!Directory.Exists(_notificationsFolderPath)) Directory.CreateDirectory(_notificationsFolderPath);

            _printJobsFilePath = Path.Combine(_notificationsFolderPath, "PrintJobs.json");
            _tempPrintJobsFilePath = Path.Combine(_notificationsFolderPath, "TempPrintJobs.json");
            _notificationsFilePath = Path.Combine(_notificationsFolderPath, "notifications.json");
            _logsFolderPath = Path.Combine(_notificationsFolderPath, "Logs");

            
            _logger = new Logger(configuration, "LocalDataOperations");
            _logger.Debug("Starting Local Data Operations");
            _validators = new Validators(_logger);
        }

        /// <summary>
        /// Gets the file path for the print jobs file.
        /// </summary>
        public string GetPrintJobsFilePath() => _printJobsFilePath;

        /// <summary>
        /// Gets the file path for the temporary print jobs file.
        /// Temp print jobs data are processed to be sent as a sync to the cloud
        /// </summary>
        public string GetTempPrintJobsFilePath() => _tempPrintJobsFilePath;

        /// <summary>
        /// Gets the folder path for the logs directory.
        /// </summary>
        public string GetLogsFolderPath() => _logsFolderPath;

        /// <summary>
        /// Processes a given print job and saves it to the local file.
        /// If the print job already exists, it updates the existing one, otherwise, it adds a new print job.
        /// </summary>
        /// <param name="printJob">The print job data to be processed and saved.</param>
        public async Task ProcessPrintJobAsync(PrintJobData printJob)
        {
            // PrintJobs.json is recreated when it is missing, or when its content does not parse
            // as a job list. Recreating it discards the unreadable content.
            if (!File.Exists(_printJobsFilePath))
            {
                await DataTool.CreateFileAsync("PrintJobs.json", _notificationsFolderPath);
            }
            else
            {
                if (!Validators.IsValidJsonFile<List<PrintJobData>>(_printJobsFilePath))
                {
                    _logger.Error($"Invalid JSON content in {_printJobsFilePath}. Reinitializing the file.");
                    await DataTool.CreateFileAsync("PrintJobs.json", _notificationsFolderPath);
                }
            }

            // A null load result is treated as an empty list.
            List<PrintJobData> printJobs = DataTool.LoadData<PrintJobData>(_printJobsFilePath) ?? new List<PrintJobData>();

            // These property names are passed to FindExisting as the ones left out when matching a
            // job.
            HashSet<string> propsToExclude = new HashSet<string> { "Count", "Pages", "Copies", "Id" };

            // Find an existing print job based on values differences, excluding the Id property
            var existingPrintJob = DataTool.FindExisting(printJobs, printJob, propsToExclude);


            // Check if the print job already exists
            if (existingPrintJob!=null)
            {
                // A matched job records the repeat instead of adding a new entry. Count rises by
                // one and the new job's driver pages are added, so 3 existing pages plus 2 new
                // ones give 5. The incoming job's Id is not kept.
                existingPrintJob.Count++;
                existingPrintJob.Driver.Pages += printJob.Driver.Pages;
            }
            else
            {
                printJobs.Add(printJob);
            }
            _logger.Debug($"Processed Print job {printJob.Id}- {printJob.Executable.OriginalFileName}");
            // The whole list is rewritten on every call.
            DataTool.SaveData(_printJobsFilePath, printJobs);
        }

        /// <summary>
        /// Reads all print jobs from the local file asynchronously.
        /// </summary>
        /// <returns>A list of print jobs or null if no print jobs exist.</returns>
        public async Task<IEnumerable<PrintJobData>?> GetPrintJobsAsync()
        {
            try
            {
                // Returns null when PrintJobs.json is missing. Otherwise the jobs are loaded from
                // the temp file, not from PrintJobs.json.
                if (!File.Exists(_printJobsFilePath))
                {
                    return null;
                }
                if (File.Exists(_tempPrintJobsFilePath) && !Validators.IsValidJsonFile<List<PrintJobData>>(_tempPrintJobsFilePath))
                {
                    _logger.Error($"Invalid JSON content in {_tempPrintJobsFilePath}. Reinitializing the file.");
                    // An unparseable temp file is deleted before the load below.
                    await DataTool.DeleteFileAsync(_tempPrintJobsFilePath);
                }
                return DataTool.LoadData<PrintJobData>(_tempPrintJobsFilePath);

            }
            catch (Exception ex)
            {
                _logger.Error("GetPrintJobsAsync:" + ex.Message);
                _logger.Error("GetPrintJobsAsync:" + ex.InnerException?.Message);
                // On an exception the result is an empty list, not null, so failure looks
                // different from a missing PrintJobs.json.
                return new List<PrintJobData>();
            }
        }

       

        /// <summary>
        /// Retrieves the amount of available RAM in the system.
        /// </summary>
        /// <returns>The amount of RAM in MB, or null if it cannot be determined.</returns>
        public string GetRAM()
        {

            string ram = null;
            try
            {
                var info = GC.GetGCMemoryInfo();
                // Uses the memory the GC reports as available, truncated to whole megabytes.
                // 17,179,869,184 bytes / 1,048,576 gives "16384 MB".
                ram = $"{info.TotalAvailableMemoryBytes / (1024 * 1024)} MB";
            }
            catch (Exception ex)
            {
                _logger.Error("GetRAM:" + ex.Message);
            }
            return ram;
        }

        /// <summary>
        /// Creates or updates the temporary print jobs file based on the current print jobs data.
        /// </summary>
        public async Task CreateTempPrintJobs()
        {
            // This only acts when no temp file exists, so a batch waiting to be sent is never
            // overwritten. New jobs keep piling up in PrintJobs.json until the temp file is gone.
            if (!File.Exists(_tempPrintJobsFilePath))
            {
                bool emptyJson = await DataTool.IsEmptyJson(_printJobsFilePath);

                if (!emptyJson)
                {
                    // The copy must happen before the reset below. Swapping the two steps would
                    // empty PrintJobs.json before its jobs reached the temp file.
                    await DataTool.CopyFileAsync(_printJobsFilePath, _tempPrintJobsFilePath);
                }

                if (File.Exists(_printJobsFilePath))
                {
                    // PrintJobs.json is reset to an empty list even when nothing was copied.
                    await DataTool.SaveDataAsync<PrintJobData>(_printJobsFilePath, new List<PrintJobData>());
                }
            }
        }
        ///<summary>
        ///Check if the temp file exists and it is not empty
        ///</summary>
        ///<returns>
        /// Temp file with data?
        ///</returns>
        public async Task<bool> TempPrintJobFileExistsWithData()
        {
            if (!File.Exists(_tempPrintJobsFilePath))
            {
                return false;
            }

            string jsonContent = await File.ReadAllTextAsync(_tempPrintJobsFilePath);

            // Content that is only "[]", with surrounding whitespace allowed, counts as empty.
            // That file is deleted so a later CreateTempPrintJobs can refill it. Any other content
            // counts as data, even content that is not valid JSON.
            if (jsonContent.Trim() == "[]")
            {
                await DataTool.DeleteFileAsync(_tempPrintJobsFilePath);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Determines whether telemetry is enabled in the registry.
        /// </summary>
        /// <returns>True if telemetry is enabled, false otherwise.</returns>
        public async Task<bool> TelemetryIsActiveAsync()
        {
            // Runs the synchronous registry read on a thread-pool thread.
            return await Task.Run(() =>
            {
               return _registryOperations.GetTelemetryKey();
            });
        }


    }
