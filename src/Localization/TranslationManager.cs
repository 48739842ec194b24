/*
 * Gives the texts of the user's language. The language file at AppPaths.LanguageFilePath is a JSON
 * object of key and text, read once; a key it lacks, or a missing file, gives the fallback text.
 */
using System.IO;
using Newtonsoft.Json;

namespace LanvoRo.Localization;

public static class TranslationManager
{
    private static Dictionary<string, string> _texts;

    public static string Translate(string key, string fallback)
    {
        _texts ??= ReadLanguageFile();
        return _texts.TryGetValue(key, out var text) && !string.IsNullOrEmpty(text) ? text : fallback;
    }

    private static Dictionary<string, string> ReadLanguageFile()
    {
        var path = AppConfig.Instance.Paths.LanguageFilePath;
        if (!File.Exists(path)) return new Dictionary<string, string>();
        return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
               ?? new Dictionary<string, string>();
    }
}
