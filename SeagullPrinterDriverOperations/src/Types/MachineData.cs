namespace Seagull.PrinterDriver.Types;

/// <summary>
/// The machine's data and its print jobs, as sent to the telemetry service.
/// </summary>
public class MachineData
{
    /// <summary>The machine identifier.</summary>
    public string? MachineId { get; set; }
    /// <summary>The operating system version.</summary>
    public string? WinVer { get; set; }
    /// <summary>The available memory.</summary>
    public string? PCRAM { get; set; }
    /// <summary>The processor name.</summary>
    public string? CPU { get; set; }
    /// <summary>The language.</summary>
    public string? Lang { get; set; }
    /// <summary>The machine's domain.</summary>
    public string? PCDomain { get; set; }
    /// <summary>The BarTender edition.</summary>
    public string? BTEdition { get; set; }
    /// <summary>The BarTender serial number.</summary>
    public string? BTSNum { get; set; }
    /// <summary>The BarTender maintenance expiration date.</summary>
    public string? BTMaintExp { get; set; }
    /// <summary>The machine name.</summary>
    public string? PCName { get; set; }
    /// <summary>The user name.</summary>
    public string? UserName { get; set; }
    /// <summary>The print jobs to sync.</summary>
    public List<PrintJobData>? PrintJobs { get; set; }
    /// <summary>The installed printer drivers.</summary>
    public List<string>? Printers { get; set; }
}
