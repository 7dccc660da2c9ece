// Stand-in for AbCommons.Models.BaseSettings of the maker's AbCommons library: settings kept as a
// JSON file whose keys are the property names.
using System.IO;
using AbCommons.Interfaces;
using Newtonsoft.Json;

namespace AbCommons.Models
{
    public class BaseSettings : ISettings
    {
        private string _path;

        /// <summary>Part of the maker's common settings: whether the program updates itself.</summary>
        public bool IsAutomaticUpdateEnabled { get; set; } = true;

        public BaseSettings()
        {
        }

        public BaseSettings(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Reads the file into a new T; a property the file omits keeps its initializer default.
        /// Returns null for a missing or empty file. The path is kept for a later Save().
        /// </summary>
        protected static T Load<T>(string path) where T : BaseSettings, new()
        {
            if (!File.Exists(path))
            {
                return null;
            }
            var settings = new T();
            var json = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            JsonConvert.PopulateObject(json, settings);
            settings._path = path;
            return settings;
        }

        /// <summary>Writes the settings to the file they came from or were created for.</summary>
        public void Save()
        {
            var folder = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(_path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
