using System.Text.Json.Serialization;

namespace Seagull.PrinterDriver.Types;

/// <summary>
/// Source-generated JSON metadata for the types the service reads and writes.
/// </summary>
[JsonSerializable(typeof(MachineData))]
[JsonSerializable(typeof(PrintJobData))]
[JsonSerializable(typeof(List<PrintJobData>))]
[JsonSerializable(typeof(object[]))]
public partial class JsonContext : JsonSerializerContext
{
}
