/*
 * Stores the user's hidden tab keys as a sorted JSON string array in the profile folder. Blank
 * keys and the three required tabs are dropped on both load and save, so those tabs can never end
 * up hidden.
 */
namespace KPlanner.Infrastructure;

using System.Text.Json;

/// <summary>Tracks which tabs the user hid.</summary>
public sealed class TabPreferences
{
    private readonly string path;

    public TabPreferences(string profileFolder)
    {
        path = Path.Combine(profileFolder, "hidden-tabs.json");
    }

    public static bool IsRequired(string key) => key is "Dashboard" or "Profiles" or "Settings";

    public HashSet<string> Load()
    {
        // A missing file or a JSON null gives an empty set, while malformed JSON makes Deserialize
        // throw.
        string[] names = File.Exists(path)
            ? JsonSerializer.Deserialize<string[]>(File.ReadAllText(path)) ?? []
            : [];
        return names.Where(x => !string.IsNullOrWhiteSpace(x) && !IsRequired(x))
            .ToHashSet(StringComparer.Ordinal);
    }

    public void Save(IEnumerable<string> hidden)
    {
        string[] names = hidden.Where(x => !string.IsNullOrWhiteSpace(x) && !IsRequired(x))
            .Distinct().Order().ToArray();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Writing a temp file and then moving it over the target means a failed write leaves the
        // previous file in place.
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(names));
        File.Move(path + ".tmp", path, true);
    }
}
