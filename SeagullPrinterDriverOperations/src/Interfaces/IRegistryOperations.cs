/*
 * Contract for reading machine, printer, BarTender and telemetry settings from the registry, and
 * for recording the last sync time; last sync, retry delay and retry period are nullable, so each
 * may be absent.
 */
using System;
using System.Collections.Generic;

namespace Seagull.PrinterDriver.Operations.Interfaces;

public interface IRegistryOperations
{
    void CreateOrUpdateLastSyncDate(DateTime lastSync);
    string GetBarTenderEdition();
    string GetBarTenderMaintenanceExpirationDate();
    string GetBarTenderSerialNumber();
    string GetCPU();
    int GetFrequency();
    DateTime? GetLastSync();
    string GetMachineId();
    int? GetMaxRetryPeriod();
    List<string> GetPrinters();
    int? GetRetryDelay();
    bool GetTelemetryKey();
    string GetTelemetryUrl();
}
