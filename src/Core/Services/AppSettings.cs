using System.Text.Json;
using System.Text.Json.Nodes;

namespace DataMover.Core.Services;

/// <summary>
/// The client's settings, kept in settings.json in the user's application-data folder under
/// DataMover, the folder that also holds the licence state.
/// </summary>
public static class AppSettings
{
    public static string Folder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DataMover");

    private static string FilePath => Path.Combine(Folder, "settings.json");

    public static string? LicenseLanguage
    {
        get => Read("licenseLanguage");
        set => Write("licenseLanguage", value);
    }

    /// <summary>The licence server's address; the default is the stand-in's on this machine.</summary>
    public static string ServerUrl => Read("serverUrl") ?? "http://127.0.0.1:5080/";

    private static JsonObject Load() =>
        File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)) as JsonObject ?? new() : new();

    private static string? Read(string name) => Load()[name]?.GetValue<string>();

    private static void Write(string name, string? value)
    {
        var settings = Load();
        settings[name] = value;
        Directory.CreateDirectory(Folder);
        File.WriteAllText(FilePath, settings.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }
}
