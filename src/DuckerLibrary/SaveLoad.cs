using System.IO;
using Newtonsoft.Json;

namespace DuckerLibrary
{
    /// <summary>
    /// Keeps the settings in a JSON file.
    /// </summary>
    public static class SaveLoad
    {
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented
        };

        /// <summary>
        /// The saved settings over the defaults, or the defaults when there is no file yet.
        /// </summary>
        public static Settings LoadSettings(string path, string fileName)
        {
            Settings settings = new Settings(true);
            string file = Path.Combine(path, fileName);
            if (File.Exists(file))
                JsonConvert.PopulateObject(File.ReadAllText(file), settings, Json);
            return settings;
        }

        public static void SaveSettings(string path, string fileName, Settings settings, bool createDirectory)
        {
            if (createDirectory)
                Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, fileName), JsonConvert.SerializeObject(settings, Json));
        }
    }
}
