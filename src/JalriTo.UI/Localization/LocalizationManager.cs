/*
 * Switches the WPF application's strings between English, Spanish and Brazilian Portuguese and
 * remembers the choice as JSON in the user's roaming application-data folder. Initialize picks the
 * starting language and hands it to Apply: first the saved setting, else a code left by the
 * installer, else Portuguese. Apply swaps the merged strings dictionary, records CurrentLanguage
 * and writes the setting back. Str reads through the application's resource lookup, so it reflects
 * whichever dictionary Apply merged last. Apply needs Application.Current to exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;

namespace JalriTo.UI.Localization
{
    /// <summary>
    /// Controls the application UI language by swapping the strings resource dictionary.
    /// Mirrors ThemeManager's pattern. Untranslated text falls back to the raw key, which
    /// surfaces a translation gap visibly instead of crashing.
    /// </summary>
    public static class LocalizationManager
    {
        private static string SettingsFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "JalriTo", "language_settings.json");

        /// <summary>
        /// Read only when the JSON settings file is absent, and never written here.
        /// </summary>
        private static string InstallerLanguageFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "JalriTo", "installer_language.txt");

        /// <summary>
        /// Set only by Apply, so it holds the enum's default value until Initialize or Apply has
        /// run.
        /// </summary>
        public static AppLanguage CurrentLanguage { get; private set; }

        public static void Initialize()
        {
            // Apply also saves, so on first run the installer's choice becomes a settings file,
            // and later starts read the JSON instead.
            Apply(LoadInitialLanguage());
        }

        public static void Apply(AppLanguage language)
        {
            // Any value other than English or Spanish falls to the pt-BR dictionary, including
            // PtBr and any undefined value cast to the enum.
            var source = language switch
            {
                AppLanguage.English => "Localization/Strings.en-US.xaml",
                AppLanguage.Spanish => "Localization/Strings.es-ES.xaml",
                _ => "Localization/Strings.pt-BR.xaml"
            };

            var dictionary = new ResourceDictionary { Source = new Uri(source, UriKind.Relative) };

            var merged = System.Windows.Application.Current.Resources.MergedDictionaries;
            // Counts down so RemoveAt does not shift entries not yet visited. "Str.MenuFile" is
            // the marker: every merged dictionary holding it is treated as a strings file and
            // removed. Each strings file must define that key, or it is never removed later.
            // Example: with [brushes, strings-en], i=1 removes strings-en and i=0 keeps the
            // brushes.
            for (var i = merged.Count - 1; i >= 0; i--)
            {
                if (merged[i].Contains("Str.MenuFile"))
                    merged.RemoveAt(i);
            }
            // Added after the removals so exactly one strings dictionary remains merged.
            merged.Add(dictionary);

            CurrentLanguage = language;
            // Saves on every call, even when the language did not change.
            SaveLanguage(language);
        }

        /// <summary>Translated string lookup with raw-key fallback for missing entries.</summary>
        public static string Str(string key)
        {
            try
            {
                // TryFindResource gives null for a missing key. A resource that is not a string
                // fails the `as` cast. With no running Application, Current is null. All three
                // cases return the key itself.
                return System.Windows.Application.Current?.TryFindResource(key) as string ?? key;
            }
            catch
            {
                return key;
            }
        }

        private static AppLanguage LoadInitialLanguage()
        {
            try
            {
                // Once a settings file exists, the installer file is ignored even if the JSON is
                // unreadable or names no known language; that case ends at PtBr.
                if (File.Exists(SettingsFilePath))
                {
                    var json = File.ReadAllText(SettingsFilePath);
                    var settings = JsonSerializer.Deserialize<LanguageSettings>(json);
                    // This TryParse overload is case-sensitive, so the stored text must match a
                    // member name exactly, as SaveLanguage writes it via ToString.
                    if (settings != null && Enum.TryParse<AppLanguage>(settings.Language, out var savedLanguage))
                        return savedLanguage;
                }
                else if (File.Exists(InstallerLanguageFilePath))
                {
                    // First run — adopt the language chosen in the installer.
                    var code = File.ReadAllText(InstallerLanguageFilePath).Trim();
                    // Codes are compared after Trim and ignoring case, so " EN-us" followed by a
                    // newline maps to English; any other code ends at PtBr.
                    if (string.Equals(code, "en-US", StringComparison.OrdinalIgnoreCase))
                        return AppLanguage.English;
                    if (string.Equals(code, "es-ES", StringComparison.OrdinalIgnoreCase))
                        return AppLanguage.Spanish;
                    if (string.Equals(code, "pt-BR", StringComparison.OrdinalIgnoreCase))
                        return AppLanguage.PtBr;
                }
            }
            catch
            {
                // Corrupt or missing preference file — fall back to the default language.
            }

            return AppLanguage.PtBr;
        }

        private static void SaveLanguage(AppLanguage language)
        {
            try
            {
                // Creates the JalriTo folder on first save; it does nothing if the folder already
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath)!);
                var json = JsonSerializer.Serialize(new LanguageSettings { Language = language.ToString() });
                File.WriteAllText(SettingsFilePath, json);
            }
            catch
            {
                // Persistence is a convenience; a failure here should not break the UI.
            }
        }

        private class LanguageSettings
        {
            /// <summary>
            /// Used when the JSON has no Language property, so such a file loads as Portuguese.
            /// </summary>
            public string Language { get; set; } = "PtBr";
        }
    }
}
