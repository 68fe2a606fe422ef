/*
 * Declares how callers ask whether a sync is due and then run it.
 */
using System.Threading.Tasks;

namespace Seagull.PrinterDriver.Operations;

public interface ICloudOperations
{
    bool ItsTimeToSync();
    Task<bool> SyncDataAsync();
}
