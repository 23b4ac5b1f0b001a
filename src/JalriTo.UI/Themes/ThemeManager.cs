using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;

namespace JalriTo.UI.Themes
{
    /// <summary>
    /// Controls the application theme by swapping the color-brush resource dictionary.
    /// The preference is persisted to the user's application-data folder so it is restored
    /// the next time the IHM starts.
    /// </summary>
    public static class ThemeManager
    {
        private static string SettingsFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "JalriTo", "ui_settings.json");

        public static AppTheme CurrentTheme { get; private set; }

        public static void Initialize()
        {
            Apply(LoadSavedTheme());
        }

        /// <summary>
        /// Every call writes the chosen theme to disk, including the call from Initialize, which
        /// writes back the theme it has just loaded.
        /// </summary>
        public static void Apply(AppTheme theme)
        {
            var source = theme == AppTheme.Light
                ? "Themes/Brushes.Light.xaml"
                : "Themes/Brushes.Dark.xaml";

            var dictionary = new ResourceDictionary { Source = new Uri(source, UriKind.Relative) };

            var merged = System.Windows.Application.Current.Resources.MergedDictionaries;
            // Any merged dictionary that defines Brush.WindowBackground counts as a theme
            // dictionary and is removed, walking backwards so removals do not shift indices still
            // to be visited. Both theme files must define that key, or switching themes would
            // stack dictionaries.
            for (var i = merged.Count - 1; i >= 0; i--)
            {
                if (merged[i].Contains("Brush.WindowBackground"))
                    merged.RemoveAt(i);
            }
            // Adding the new dictionary last means its brushes win over any other dictionary that
            // defines the same keys.
            merged.Add(dictionary);

            CurrentTheme = theme;
            SaveTheme(theme);
        }

        private static AppTheme LoadSavedTheme()
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    var json = File.ReadAllText(SettingsFilePath);
                    var settings = JsonSerializer.Deserialize<UiSettings>(json);
                    // An unknown or misspelled theme name falls through to the Dark default.
                    if (settings != null && Enum.TryParse<AppTheme>(settings.Theme, out var theme))
                        return theme;
                }
            }
            catch
            {
                // Corrupt or missing preference file — fall back to the default theme.
            }

            return AppTheme.Dark;
        }

        private static void SaveTheme(AppTheme theme)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath)!);
                var json = JsonSerializer.Serialize(new UiSettings { Theme = theme.ToString() });
                File.WriteAllText(SettingsFilePath, json);
            }
            catch
            {
                // Persistence is a convenience; a failure here should not break the UI.
            }
        }

        private class UiSettings
        {
            /// <summary>
            /// The stored text must match an AppTheme member name, because it is read back with
            /// Enum.TryParse.
            /// </summary>
            public string Theme { get; set; } = "Dark";
        }
    }
}
