/*
 * Checks how RegistryOperations reads its settings, with fallbacks for absent or unusable values,
 * and that the machine Id is created on first use and read back afterwards.
 */
using Seagull.PrinterDriver.Operations;

namespace Seagull.PrinterDriver.Tests;

public class RegistryOperationsTests : TestEnvironment
{
    private const string NotificationsKey = "Software\\Seagull Scientific\\Drivers\\Notifications";
    private readonly RegistryOperations _registryOperations = new(Configuration());

    /// <summary>
    /// Telemetry counts as active when it is absent, when it cannot be parsed and for any number
    /// other than 0.
    /// </summary>
    [Theory]
    [InlineData(null, true)]
    [InlineData("0", false)]
    [InlineData("1", true)]
    [InlineData("not a number", true)]
    [InlineData("5", true)]
    public void GetTelemetryKey_IsOffOnlyForZero(string? telemetry, bool active)
    {
        if (telemetry != null) _registryOperations.SetRegistryValues("Software\\Seagull Scientific\\Common", "Telemetry", telemetry);

        Assert.Equal(active, _registryOperations.GetTelemetryKey());
    }

    /// <summary>
    /// An absent, zero or negative Frequency falls back to 604800 seconds, which is 7 × 24 × 3600,
    /// or seven days.
    /// </summary>
    [Theory]
    [InlineData(null, 604800)]
    [InlineData("0", 604800)]
    [InlineData("-30", 604800)]
    [InlineData("30", 30)]
    public void GetFrequency_TakesAPositiveValueElseSevenDays(string? frequency, int expected)
    {
        if (frequency != null) _registryOperations.SetRegistryValues(NotificationsKey, "Frequency", frequency);

        Assert.Equal(expected, _registryOperations.GetFrequency());
    }

    /// <summary>
    /// The Id must parse as a GUID, be stored under SeagullDriverClientID, and be returned
    /// unchanged by a second call.
    /// </summary>
    [Fact]
    public void GetMachineId_CreatesTheIdOnceAndKeepsIt()
    {
        string machineId = _registryOperations.GetMachineId();

        Assert.True(Guid.TryParse(machineId, out _));
        Assert.Equal(machineId, _registryOperations.GetMachineId());
        Assert.Equal(machineId, _registryOperations.GetRegistryValues(NotificationsKey, "SeagullDriverClientID"));
    }
}
