/*
 * Keeps the AI API key and model name in static properties and stores them in ai_settings.json
 * under a JalriTo folder in the user's ApplicationData directory. Load reads the file, unprotects
 * the key with DpapiProtector and leaves the defaults in place when the file is missing or
 * unreadable. Save updates the in-memory values first and then writes the protected key. Both
 * methods swallow all exceptions.
 */
using System;
using System.IO;
using System.Text.Json;

namespace JalriTo.UI.Ai
{
    public static class AiSettingsManager
    {
        public static string ApiKey { get; private set; } = "";
        public static string Model { get; private set; } = ClaudeAiService.DefaultModel;

        private static string SettingsFilePath =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "JalriTo", "ai_settings.json");

        /// <summary>
        /// A key of only whitespace counts as no key.
        /// </summary>
        public static bool HasApiKey => !string.IsNullOrWhiteSpace(ApiKey);

        public static void Load()
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    var json = File.ReadAllText(SettingsFilePath);
                    var stored = JsonSerializer.Deserialize<StoredSettings>(json);
                    if (stored != null)
                    {
                        // A null protected value becomes "" before it is unprotected.
                        ApiKey = DpapiProtector.Unprotect(stored.ApiKeyProtected ?? "");
                        // A blank stored model leaves the current Model unchanged.
                        if (!string.IsNullOrWhiteSpace(stored.Model))
                        {
                            Model = stored.Model;
                        }
                    }
                }
            }
            catch { /* Ignora erros de leitura — usa os padrões */ }
        }

        public static void Save(string apiKey, string model)
        {
            // These assignments run before the try block, so the new values stay in memory even if
            // the disk write fails.
            ApiKey = apiKey ?? "";
            // A blank model falls back to the default model, as the Model initializer does.
            Model = string.IsNullOrWhiteSpace(model) ? ClaudeAiService.DefaultModel : model.Trim();
            try
            {
                // Creates the JalriTo folder on first save; this does nothing if the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath)!);
                var stored = new StoredSettings
                {
                    ApiKeyProtected = DpapiProtector.Protect(ApiKey),
                    Model = Model
                };
                File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(stored));
            }
            catch { /* Falha silenciosa */ }
        }

        /// <summary>
        /// The file holds only the protected form of the key, never the plain key.
        /// </summary>
        private class StoredSettings
        {
            public string ApiKeyProtected { get; set; } = "";
            public string Model { get; set; } = "";
        }
    }
}
