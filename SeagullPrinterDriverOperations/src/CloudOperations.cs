using System.Text;
using System.Text.Json;
using Seagull.PrinterDriver.CustomLogger;
using Seagull.PrinterDriver.Operations.Interfaces;
using Seagull.PrinterDriver.Types;
using Microsoft.Extensions.Configuration;

namespace Seagull.PrinterDriver.Operations;

/// <summary>
/// Handles cloud operations such as syncing data with the cloud service.
/// Responsible for managing data synchronization, sending telemetry, and ensuring proper communication with cloud APIs.
/// </summary>
public class CloudOperations : ICloudOperations
    {
        private ILocalDataOperations _localOperations;
        private IRegistryOperations _registryOperations;
        private readonly HttpClient _httpClient;
        private readonly Seagull.PrinterDriver.CustomLogger.ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudOperations"/> class with the necessary dependencies.
        /// </summary>
        /// <param name="localOperations">The local data operations handler, responsible for managing local data storage.</param>
        /// <param name="registryOperations">The registry operations handler, responsible for managing registry-based settings and configurations.</param>

        public CloudOperations(ILocalDataOperations localOperations, IRegistryOperations registryOperations, IConfiguration configuration)
        {
            _localOperations = localOperations;
            _registryOperations = registryOperations;
            _httpClient = new HttpClient(new HttpClientHandler());
            _localOperations.GetLogsFolderPath();
            _logger = new Logger(configuration, "CloudOperations");
            _logger.Debug("Starting CloudOperations");
        }

        /// <summary>
        /// Determines if it's time to initiate a data sync with the cloud.
        /// Based on the sync frequency and last sync time, this method checks whether a sync should occur.
        /// </summary>
        /// <returns>True if it's time to sync, false otherwise.</returns>
        public bool ItsTimeToSync()
        {

            // This blocks on the async check. A temp file still holding jobs makes a sync due at
            // once, whatever the frequency. The same call deletes a temp file holding only "[]".
            bool tempFileHasData = _localOperations.TempPrintJobFileExistsWithData().Result;
            if (tempFileHasData)
            {
                return tempFileHasData;
            }

            // Frequency is in seconds. With the 604800 default and a last sync at 10:00 on a
            // Monday, the next sync is due at 10:00 the following Monday.
            int frequency = _registryOperations.GetFrequency();
            // GetLastSync rethrows when the stored date cannot be parsed, so that exception leaves
            // this method.
            DateTime? lastSync = _registryOperations.GetLastSync();
            if (lastSync == null)
            {
                return true;
            }
            else
            {
                var nextSync = lastSync.Value.AddSeconds(frequency);
                bool timeToSync = DateTime.Now >= nextSync;
                if (timeToSync)
                {
                    _logger.Debug($"Last sync:{lastSync}- Frequency: {frequency}- Next sync:{nextSync} - It's time to sync!");
                }
                return timeToSync;

            }
        }

        /// <summary>
        /// Builds the upload payload. Language, user name, PC name and domain are always sent as
        /// empty strings.
        /// </summary>
        private async Task<MachineData> ProcessMachineDataForSync()
        {
            _logger.Debug("Processing MachineData");
            MachineData md = new MachineData();

            //local data
            var printJobs = await _localOperations.GetPrintJobsAsync();
            List<string> printers = _registryOperations.GetPrinters();

            string machineId = _registryOperations.GetMachineId();

            string language = string.Empty;
            string userName = string.Empty;
            string pcName = string.Empty;
            string pcDomain = string.Empty;
            string winVersion = Environment.OSVersion.ToString();
            string pcRam = _localOperations.GetRAM();
            string cpu = _registryOperations.GetCPU();
            string barTenderEdition = _registryOperations.GetBarTenderEdition();
            string barTenderSerialNumber = _registryOperations.GetBarTenderSerialNumber();
            string barTenderMaintenanceExpirationDate = _registryOperations.GetBarTenderMaintenanceExpirationDate();

            md.MachineId = machineId;
            md.WinVer = winVersion;
            md.PCRAM = pcRam; 
            md.CPU = cpu;
            md.Lang = language;

            md.PCDomain = pcDomain;
            md.BTEdition = barTenderEdition;
            md.BTSNum = barTenderSerialNumber;
            md.BTMaintExp = barTenderMaintenanceExpirationDate;
            md.PCName = pcName;
            md.UserName = userName;

            // PrintJobs is null rather than an empty list when the local reader returns null,
            // which happens when PrintJobs.json does not exist.
            md.PrintJobs = printJobs != null ? printJobs.ToList() : null;
            // GetPrinters returns an empty or partial list on failure, never null, so this call
            // needs no null check.
            md.Printers = printers.ToList();

            return md;
        }

        /// <summary>
        /// Syncs data with the cloud service.
        /// This method retrieves machine data and sends it to the cloud endpoint, updating the last sync time.
        /// </summary>
        /// <returns>True if the sync was successful, false otherwise.</returns>
        public async Task<bool> SyncDataAsync()
        {
            // Any exception here, from reading data, serializing or posting, is logged and
            // reported as false. No registry value is written in this method.
            try
            {
                string telemetryUrl = _registryOperations.GetTelemetryUrl();
                var md = await ProcessMachineDataForSync();
                // Serialization goes through the JsonContext.Default resolver, so MachineData and
                // its member types must be registered there or Serialize throws.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    TypeInfoResolver = JsonContext.Default
                };
                var jsonContent = new StringContent(JsonSerializer.Serialize(md, options), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _httpClient.PostAsync(telemetryUrl, jsonContent);
                // This logs the request line, not the response body.
                _logger.Debug($"Status: {response.StatusCode}- Response: {response.RequestMessage?.ToString()}");
                // The body is read and discarded, so the result depends only on the HTTP status
                // code.
                await response.Content.ReadAsStringAsync();
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {

                _logger.Error("Sending data to the cloud: " + ex.Message);
                return false;
            }
        }


    }
