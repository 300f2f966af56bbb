/*
 * Loads UI text for English or Japanese from an embedded JSON object of string pairs and serves it
 * by key. The indexer returns the key itself when no text is found, including before any Load
 * call. Load throws InvalidOperationException, worded in the requested language, when the resource
 * is missing or does not parse.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace WpfApp1.Features.Common;

public sealed class LanguageManager
{
    private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

    public AppLanguage CurrentLanguage { get; private set; }

    public string this[string key]
    {
        get
        {
            return _texts.TryGetValue(key, out var value) ? value : key;
        }
    }

    public void Load(AppLanguage language)
    {
        // Any value other than English selects the Japanese resource.
        string resourceName = language == AppLanguage.English
            ? "WpfApp1.Resources.Languages.en.json"
            : "WpfApp1.Resources.Languages.ja.json";

        Assembly assembly = Assembly.GetExecutingAssembly();

        using Stream? stream =
            assembly.GetManifestResourceStream(resourceName);

        if (stream == null)
        {
            string message = language == AppLanguage.English
                ? "The language resource could not be loaded.\n" + resourceName
                : "言語リソースを読み込めませんでした。\n" + resourceName;

            throw new InvalidOperationException(message);
        }

        Dictionary<string, string>? dictionary;

        try
        {
            dictionary =
                JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
        }
        catch (JsonException ex)
        {
            string message = language == AppLanguage.English
                ? "Failed to parse the language resource.\n" + resourceName
                : "言語リソースの解析に失敗しました。\n" + resourceName;

            throw new InvalidOperationException(message, ex);
        }

        // Deserializing the JSON literal null gives null without throwing, so it gets the same
        // parse-failure message.
        if (dictionary == null)
        {
            string message = language == AppLanguage.English
                ? "Failed to parse the language resource.\n" + resourceName
                : "言語リソースの解析に失敗しました。\n" + resourceName;

            throw new InvalidOperationException(message);
        }

        // The old texts are cleared only after parsing succeeds, so a failed Load keeps the
        // previous texts and CurrentLanguage.
        _texts.Clear();

        foreach (var item in dictionary)
        {
            _texts[item.Key] = item.Value;
        }

        CurrentLanguage = language;
    }
}
