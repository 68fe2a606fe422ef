using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Seagull.PrinterDriver.CustomLogger;
using Seagull.PrinterDriver.Operations.Interfaces;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Seagull.PrinterDriver.Operations;

/// <summary>
/// Handles registry-based operations for setting and retrieving configuration values.
/// Implements methods for registry access and manipulation, particularly for managing sync settings and machine identifiers.
/// </summary>
public class RegistryOperations : IRegistryOperations
    {
        private readonly Seagull.PrinterDriver.CustomLogger.ILogger _logger;


        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryOperations"/> class.
        /// </summary>
        public RegistryOperations(IConfiguration configuration)
        {
            _logger = new Logger(configuration, "RegistryOperations");
            _logger.Debug("Starting  RegistryOperations");
        }

        /// <summary>
        /// Sets registry values under the specified registry key path.
        /// </summary>
        /// <param name="keyPath">The registry key path.</param>
        /// <param name="valueName">The name of the value to set within the registry key path.</param>
        /// <param name="value">The value to be set in the registry.</param>
        public void SetRegistryValues(string keyPath, string valueName, string value)
        {
            try
            {
                // CreateSubKey under HKLM opens or creates the key and needs write access there.
                // Denied access lands in the UnauthorizedAccessException handler below.
                using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    // The key's access rules are set from this object, which holds only a
                    // full-control allow rule for LocalSystem, inherited by subkeys. The rules are
                    // applied before the value, so a failure here means no value is written.
                    var security = new RegistrySecurity();
                    var rule = new RegistryAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                        RegistryRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None, AccessControlType.Allow);
                    security.AddAccessRule(rule);
                    key.SetAccessControl(security);
                    key.SetValue(valueName, value);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Error("SetRegistryValues UnauthorizedAccessException when setting registry value: " + ex.Message);
                // The debug line includes the value being written.
                _logger.Debug($"KeyPath: {keyPath} ValueName: {valueName} Value:{value}");
            }
            catch (Exception ex)
            {
                _logger.Error("SetRegistryValues Setting registry value: " + ex.Message);
                _logger.Debug($"KeyPath: {keyPath} ValueName: {valueName} Value:{value}");
            }
        }

        /// <summary>
        /// Retrieves a registry value from the specified key path and value name.
        /// </summary>
        /// <param name="keyPath">The registry key path.</param>
        /// <param name="valueName">The name of the value to retrieve under the registry key path.</param>
        /// <returns>The value of the registry key or null if it doesn't exist.</returns>
        public string? GetRegistryValues(string keyPath, string valueName)
        {
            try
            {
                // OpenSubKey opens read-only. A missing key yields null, and the method then falls
                // through to return null.
                using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        var value = key.GetValue(valueName);
                        // Non-string values come back through ToString, so a DWORD 1 becomes "1".
                        return value?.ToString();
                    }
                }
            }
            catch (System.Security.SecurityException ex)
            {
                _logger.Error("GetRegistryValues SecurityException: " + ex.Message);
                _logger.Debug($"KeyPath: {keyPath} ValueName: {valueName} ");
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Error("GetRegistryValues UnauthorizedAccessException (GetRegistryValues): " + ex.Message);
                _logger.Debug($"KeyPath: {keyPath} ValueName: {valueName} ");

            }
            catch (Exception ex)
            {
                _logger.Error("GetRegistryValues Accessing registry (GetRegistryValues): " + ex.Message);
                _logger.Debug($"KeyPath: {keyPath} ValueName: {valueName} ");
            }
            // Null means a missing key, a missing value or any read error. Callers cannot tell
            // these apart.
            return null;
        }

        /// <summary>
        /// Retrieves the processor name from the system registry's hardware description section.
        /// </summary>
        /// <returns>The processor name as a string or null if it's not found or an error occurred.</returns>
        public string GetCPU()
        {
            // Returns an empty string, not null, when the key or value is absent or the read
            // fails.
            string cpuName = string.Empty;
            try
            {
                using RegistryKey? key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
                if (key != null)
                {
                    // Retrieve the processor name from the registry value
                    object? registryValue = key.GetValue("ProcessorNameString");
                    if (registryValue != null)
                    {
                        cpuName = registryValue.ToString();
                    }
                }
            }
            catch (Exception ex)
            {

                _logger.Error("Error getting CPU: " + ex.Message);
            }
            return cpuName;
        }

        /// <summary>
        /// Retrieves a list of printer names from the system registry based on the operating system version.
        /// </summary>
        ///<returns> A <see cref="List{T}"/> of printer names as <see cref="string"/>s. If no printers are found
        /// or an error occurs, an empty list is returned.</returns>
        public List<string> GetPrinters()
        {
            List<string> printers = new List<string>();
            try
            {
                // Subkey names from both keys go into one list without removing duplicates, so a
                // name present under Version-4 and Version-3 appears twice.
                string[] subKeys = new[]
                {
                    @"SYSTEM\CurrentControlSet\Control\Print\Environments\Windows x64\Drivers\Version-4",
                    @"SYSTEM\CurrentControlSet\Control\Print\Environments\Windows x64\Drivers\Version-3"
                };

                foreach (var subKey in subKeys)
                {
                    using RegistryKey? key = Registry.LocalMachine.OpenSubKey(subKey);
                    if (key != null)
                    {
                        foreach (string printerName in key.GetSubKeyNames())
                        {
                            printers.Add(printerName);
                        }
                    }
                }


                return printers;
            }
            catch (Exception ex)
            {

                _logger.Error("Error getting printers: " + ex.Message);
            }
           
            // When an exception interrupts the loop, the names gathered before it are still
            // returned.
            return printers;

        }


        /// <summary>
        /// Creates or updates the registry value with the specified key path and value name.
        /// </summary>
        /// <param name="keyPath">The registry key path.</param>
        /// <param name="valueName">The name of the value to be updated or created under the registry key path.</param>
        /// <param name="value">The value to be set in the registry.</param>
        public void CreateOrUpdateRegistryValue(string keyPath, string valueName, string value)
        {
            try
            {
                GetRegistryValues(keyPath, valueName);
                SetRegistryValues(keyPath, valueName, value);
                GetRegistryValues(keyPath, valueName);
            }
            catch (Exception ex)
            {
                _logger.Error("CreateOrUpdateRegistryValue: " + ex.Message);
                _logger.Debug($"KeyPath: {keyPath} ValueName: {valueName} Value:{value}");
            }
        }

        /// <summary>
        /// Creates a machine identifier.
        /// </summary>
        public string CreateMachineId()
        {
            try
            {
                // A new GUID is written only when the value is absent, then the value is read
                // back. SetRegistryValues logs rather than throws, so if the write fails the
                // read-back yields null and null is returned.
                if (GetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "SeagullDriverClientID") == null)
                {
                    SetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "SeagullDriverClientID", Guid.NewGuid().ToString());
                }
                string result = GetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "SeagullDriverClientID");

                Console.WriteLine(result);
                return result;
            }
            catch (Exception ex)
            {
                _logger.Error("CreateMachineId: " + ex.Message);
                // This GUID is never stored, so each failing call returns a different id.
                return Guid.NewGuid().ToString();
            }
        }
        /// <summary>
        /// Gets a machine identifier.
        /// </summary>
        public string GetMachineId()
        {
            try
            {
                string machineId = GetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "SeagullDriverClientID");
                if (string.IsNullOrEmpty(machineId))
                    machineId = CreateMachineId();
                return machineId;
            }
            catch (Exception ex)
            {
                _logger.Error("GetMachineId: " + ex.Message);
                return Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Creates/Updates last Sync Config registry value.
        /// </summary>
        /// <param name="lastSync"> Last sync value</param>

        public void CreateOrUpdateLastSyncDate(DateTime lastSync)
        {
            // DateTime.ToString() uses the current culture's format. GetLastSync parses with
            // Convert.ToDateTime, also culture-dependent, so the round trip holds only when both
            // run under the same culture.
            CreateOrUpdateRegistryValue("Software\\Seagull Scientific\\Drivers\\Notifications", "LastSync", lastSync.ToString());
        }

        /// <summary>
        /// Gets the telemetry URL from the registry.
        /// </summary>
        /// <returns>The Telemetry URL.</returns>
        public string GetTelemetryUrl()
        {
            // A non-empty override value takes precedence over the built-in URL.
            string url = GetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "TelemetryURLOverride");
            if (string.IsNullOrEmpty(url))
            {
                return "https://telemetry.example/TelemetryAPI/api/v1/DriverTelemetry/Events";
            }
            return url;
        }

        /// <summary>
        /// Gets the maximum retry period for syncing data from the registry.
        /// </summary>
        /// <returns>The maximum retry period in seconds, or null if not found.</returns>
        public int? GetMaxRetryPeriod()
        {
            string maxRetryPeriod = GetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "MaxRetryPeriod");
            // Returns null for a missing or non-integer value. There is no range check, so 0 and
            // negative numbers are returned as stored.
            if (maxRetryPeriod != null && int.TryParse(maxRetryPeriod, out int result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Gets the retry sync frequency for syncing data from the registry.
        /// </summary>
        /// <returns>The retry period in seconds, or null if not found.</returns>
        public int? GetRetryDelay()
        {
            // Same rules as GetMaxRetryPeriod: null when missing or not an integer, with no range
            // check.
            string retryPeriod = GetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "RetryDelay");
            if (retryPeriod != null && int.TryParse(retryPeriod, out int result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Gets the sync frequency for syncing data from the registry.
        /// </summary>
        /// <returns>The frequency period in seconds, or null if not found.</returns>
        public int GetFrequency()
        { 
            const int defaultFrequency = 604800; // 7 days in seconds 
            try
            {
                string frequency = GetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "Frequency");

                // Return default frequency if value is not found
                if (string.IsNullOrEmpty(frequency))
                {
                    return defaultFrequency;
                }
                // Zero, negative and non-integer values fall back to the default, so callers
                // always get a positive number of seconds.
                if (int.TryParse(frequency, out int parsedValue) && parsedValue > 0)
                {
                    return parsedValue;
                }

                // Return default frequency if conversion fails
                return defaultFrequency;
            }
            catch (Exception ex)
            {

                _logger.Error("GetFrequency: " + ex.Message);
                return defaultFrequency;
            }
        }

        /// <summary>
        /// Gets the BarTender Edition Config registry value.
        /// </summary>
        public string GetBarTenderEdition()
        {
            // GetRegistryValues already catches its own errors, so an absent value or a read
            // failure both give null here.
            string barTenderEdition = null;
            try
            {
                barTenderEdition = GetRegistryValues("Software\\Seagull Scientific\\BarTender\\Licensing", "Edition");
                return barTenderEdition;
            }
            catch (Exception ex)
            {

                _logger.Error("GetBarTenderEdition: " + ex.Message);
            }
            return barTenderEdition;
        }
        /// <summary>
        /// Gets the BarTender Mantenance Expiration Date Config registry value
        /// </summary>
        public string GetBarTenderMaintenanceExpirationDate()
        {
            string barTenderMaintenanceExpDate = null;
            try
            {
                barTenderMaintenanceExpDate = GetRegistryValues("Software\\Seagull Scientific\\BarTender\\Licensing", "MaintenanceExpirationDate");
                return barTenderMaintenanceExpDate;
            }
            catch (Exception ex)
            {

                _logger.Error("GetBarTenderMaintenanceExpirationDate: " + ex.Message);
            }
            return barTenderMaintenanceExpDate;
        }


        /// <summary>
        /// Retrieves the value of the SerialNumber registry key.
        /// </summary>
        public string GetBarTenderSerialNumber()
        {

            string barTenderSerialNumber = null;
            try
            {
                barTenderSerialNumber = GetRegistryValues("Software\\Seagull Scientific\\BarTender\\Licensing", "SerialNumber");
                return barTenderSerialNumber;
            }
            catch (Exception ex)
            {

                _logger.Error("GetBarTenderSerialNumber: " + ex.Message);
            }
            return barTenderSerialNumber;
        }

        /// <summary>
        /// Gets the sync last registry date and sets the default value when it doesn't exist
        /// </summary>
        public DateTime? GetLastSync()
        {
            try
            {
                string lastSync = GetRegistryValues("Software\\Seagull Scientific\\Drivers\\Notifications", "LastSync");

                // On first run with no stored value, a date in [now, now + frequency) is stored
                // and returned. With the default 604800 and a random offset of 100000,
                // ItsTimeToSync computes the first sync at now + 704800 seconds. The first sync
                // therefore falls 7 to 14 days out, varying between machines.
                if (string.IsNullOrEmpty(lastSync))
                {
                    // The seed is the current millisecond, so there are only 1000 possible
                    // sequences.
                    var random = new Random(DateTime.Now.Millisecond);
                    DateTime randomDate = DateTime.Now.AddSeconds(random.Next(GetFrequency()));
                    // The seeded date is written so later calls read the same value. If the write
                    // fails, which is logged rather than thrown, each call draws a new random
                    // date.
                    CreateOrUpdateLastSyncDate(randomDate);  
                    return randomDate;
                }
                // Convert.ToDateTime throws FormatException on text it cannot parse, and the catch
                // below rethrows it.
                return Convert.ToDateTime(lastSync);
            }
            catch (Exception ex)
            {
                _logger.Error("GetLastSync:" + ex.Message);
                _logger.Error("GetLastSync " + ex.InnerException?.Message);
                throw;
            }
        }


        /// <summary>
        /// Retrieves the value of the telemetry registry key.
        /// </summary>
        /// <returns>
        /// Returns true if the telemetry key is missing, null, or invalid (example 'adfasdfs').
        /// If the value is 1, it returns true.
        /// If the value is 0, it returns false.
        /// </returns>
        public bool GetTelemetryKey()
        {
            // A read error also returns null, so telemetry counts as enabled. Only a stored 0
            // disables it.
            string value = GetRegistryValues("Software\\Seagull Scientific\\Common", "Telemetry");

            if (value == null)
            {
                return true;
            }

            // Try to convert the value to an integer
            if (!int.TryParse(value, out int numericValue))
            {
                _logger.Debug("Invalid telemetry value in the registry: " + value + ". Could not convert to integer.");
                return true;
            }

            if (numericValue != 0 && numericValue != 1)
            {
                _logger.Debug($"Invalid telemetry value in the registry: {numericValue}. Expected 0 or 1.");
                return true;
            }

            return numericValue == 1;
        }


    }
