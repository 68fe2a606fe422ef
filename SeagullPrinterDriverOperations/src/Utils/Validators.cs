/*
 * Checks whether a file holds JSON that deserializes to T, logging and returning false on any
 * failure. The static check logs through a static logger that only the constructor sets, so a
 * Validators instance must be created before the check is called.
 */
using System;
using System.IO;
using System.Text.Json;
using Seagull.PrinterDriver.CustomLogger;
using Seagull.PrinterDriver.Types;

namespace Seagull.PrinterDriver.Operations.Utils;

public class Validators
{
    private static ILogger _logger = default!;

    public Validators(ILogger logger)
    {
        _logger = logger;
    }


    public static bool IsValidJsonFile<T>(string filePath)
    {
        try
        {
            var content = File.ReadAllText(filePath);
            var option = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true, TypeInfoResolver = JsonContext.Default };
            // Only whether deserialization succeeds matters; the result is discarded.
            JsonSerializer.Deserialize<T>(content, option);
            return true;
        }
        catch (JsonException ex)
        {
            _logger.Error($"JSON validation failed: {ex.Message}");
            return false;
        }
        catch (Exception ex)
        {
            _logger.Error($"Error while validating JSON file: {ex.Message}");
            return false;
        }
    }
}
