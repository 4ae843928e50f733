/*
 * Persists DatabaseSettings as indented JSON in settings.json, inside a folder under the user's
 * local application data.
 */
using System;
using System.IO;
using System.Text.Json;

namespace FilmBibliothek.Services
{
    internal class SettingsManager
    {
        // AppData folder way
        private static readonly string FolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "FilmBibliothek");

        private static readonly string FilePath = Path.Combine(FolderPath, "settings.json");

        public static DatabaseSettings LoadSettings()
        {
            // A missing file yields null, which RegisterWindow reports as an error; unreadable
            // JSON throws instead.
            if (!File.Exists(FilePath))
                return null!;

            string json = File.ReadAllText(FilePath);
            return JsonSerializer.Deserialize<DatabaseSettings>(json)!;
        }

        public static void SaveSettings(DatabaseSettings settings)
        {
            // Creates the folder on the first save; after that, the file is overwritten on each
            // save.
            if (!Directory.Exists(FolderPath))
                Directory.CreateDirectory(FolderPath);

            string json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(FilePath, json);
        }
    }
}
