/*
 * Loads one embedded JSON resource of key-to-text pairs once, and translates keys through it.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace KPlanner.App;

public static class Localizer
{
    static readonly Dictionary<string, string> Strings = Load();
    static Dictionary<string, string> Load()
    {
        using Stream? stream = typeof(Localizer).Assembly.GetManifestResourceStream("KPlanner.App.Resources.Strings.tr.json");
        // A missing resource yields an empty table, so every key then translates to itself.
        return stream is null ? [] : JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? [];
    }
    public static string Translate(string key) => Strings.GetValueOrDefault(key, key);
    /// <summary>
    /// FormatException follows if the text references more arguments than are given.
    /// </summary>
    public static string Format(string key, params object?[] args) => string.Format(CultureInfo.CurrentCulture, Translate(key), args);
}
