using System;
using System.IO;
using Newtonsoft.Json;

namespace PigmentsCore.Core
{
    /// <summary>
    /// Locates the folder where PigMent keeps its settings and libraries.
    /// </summary>
    public static class PigmentPaths
    {
        /// <summary>
        /// Returns the config folder (ApplicationData/PigMent), creating it when missing.
        /// </summary>
        public static string GetOrCreateApplicationDataPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PigMent");
            Directory.CreateDirectory(path);
            return path;
        }

        internal static string ConfigFile(string fileName) => Path.Combine(GetOrCreateApplicationDataPath(), fileName);
    }

    /// <summary>
    /// Reads and writes the JSON files of the stores.
    /// </summary>
    internal static class JsonFile
    {
        internal static T Read<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        internal static void Write(string path, object value)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
