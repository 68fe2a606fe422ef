/*
 * Static helpers for JSON list files: load and save lists of T with System.Text.Json using
 * JsonContext.Default as the type resolver; create, copy and delete files; test a file for an
 * empty array; and find the first list item matching another by property comparison. Each call
 * opens and closes its own file, and the class keeps no state between calls.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using Seagull.PrinterDriver.Types;

namespace Seagull.PrinterDriver.Operations.Utils;

public class DataTool
{
    /// <summary>
    /// Returns an empty list when the file is missing or its JSON is the literal null; malformed
    /// JSON throws to the caller.
    /// </summary>
    public static List<T> LoadData<T>(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return new List<T>();
        }

        string content = File.ReadAllText(filePath);
        // T must be resolvable through JsonContext.Default, since it supplies the type metadata
        // here and in the save methods.
        var option = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true, TypeInfoResolver = JsonContext.Default };

        return JsonSerializer.Deserialize<List<T>>(content, option) ?? new List<T>();
    }

    public static void SaveData<T>(string filePath, List<T> data)
    {
        var option = new System.Text.Json.JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = false, TypeInfoResolver = JsonContext.Default };
        if (!File.Exists(filePath))
        {
            var emptyJson = JsonSerializer.Serialize(new object[] { }, option);
            File.WriteAllText(filePath, emptyJson);
        }
        // The whole file is replaced by the indented list on each call, so an empty list writes
        // [].
        var json = JsonSerializer.Serialize(data, option);
        File.WriteAllText(filePath, json);
    }

    public static async Task SaveDataAsync<T>(string filePath, List<T> data)
    {

        var option = new System.Text.Json.JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = false, TypeInfoResolver = JsonContext.Default };
        var json = JsonSerializer.Serialize(data, option);

        // FileMode.Create truncates an existing file, and FileShare.None keeps other openers out
        // until the writer is disposed at method end.
        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
        using var writer = new StreamWriter(fileStream);
        await writer.WriteAsync(json);
    }

    public static async Task CreateFileAsync(string fileName, string path)
    {
        // Overwrites any existing file at that path with an empty JSON array.
        await File.WriteAllTextAsync(Path.Combine(path, fileName), "[]");
    }

    public static async Task DeleteFileAsync(string filePath)
    {
        if (File.Exists(filePath))
        {
            await Task.Run(() => File.Delete(filePath));
            Console.WriteLine("File deleted successfully.");
        }
    }

    public static async Task<bool> IsEmptyJson(string filePath)
    {
        if (!File.Exists(filePath))
            return true;

        string content = await File.ReadAllTextAsync(filePath);
        // Only content that trims to exactly [] counts as empty: a missing file gives true, but an
        // empty file or [ ] gives false.
        return content.Trim() == "[]";
    }


    public static async Task CopyFileAsync(string sourcePath, string destinationPath)
    {
        // A missing source and every exception end silently, so callers cannot tell whether the
        // copy happened; an existing destination is overwritten.
        try
        {
            if (!File.Exists(sourcePath))
            {
                return;
            }

            using (FileStream sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true))
            using (FileStream destinationStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true))
            {
                await sourceStream.CopyToAsync(destinationStream);
            }
        }
        catch
        {
        }

    }

    public static T? FindExisting<T>(List<T> items, T job, HashSet<string> propsToExclude)
    {
        // Linear scan returning the first item equal to job under
        // ComparisonTool.ArePropertiesEqual, with the names in propsToExclude passed as
        // exclusions.
        foreach (T item in items)
        {
            if (ComparisonTool.ArePropertiesEqual(item, job, propsToExclude))
                return item;
        }
        return default(T);  // Retorna null o el valor por defecto para el tipo T
    }
}
