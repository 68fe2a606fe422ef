using System.Text.Json.Serialization;

namespace Seagull.PrinterDriver.Types;

/// <summary>
/// A print job as the printer driver reports it through the named pipe.
/// </summary>
public class PrintJobData
{
    /// <summary>
    /// Identifies the print job; a job whose Id was already received is skipped.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// How many identical print jobs this entry stands for.
    /// </summary>
    public int Count { get; set; } = 1;

    /// <summary>
    /// What the driver printed.
    /// </summary>
    public DriverData? Driver { get; set; }

    /// <summary>
    /// The program that printed.
    /// </summary>
    public ExecutableData? Executable { get; set; }

    /// <summary>
    /// The incoming text that could not be read as a print job, if any.
    /// </summary>
    [JsonIgnore]
    public string? InvalidData { get; set; }

    /// <summary>
    /// Tells whether the print job was read and holds an Id, a Driver and an Executable.
    /// </summary>
    public bool IsValid() => InvalidData == null && Id != Guid.Empty && Driver != null && Executable != null;
}

/// <summary>
/// The driver's part of a print job.
/// </summary>
public class DriverData
{
    /// <summary>
    /// The number of pages printed.
    /// </summary>
    public int Pages { get; set; }
}

/// <summary>
/// The printing program's part of a print job.
/// </summary>
public class ExecutableData
{
    /// <summary>
    /// The original file name of the printing program.
    /// </summary>
    public string? OriginalFileName { get; set; }
}
