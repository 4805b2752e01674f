/*
 * Keeps settings as string values in a dictionary that is loaded from and saved to one JSON file.
 * Bools and ints are stored as their text and parsed on read; a missing key or text that does not
 * parse gives the caller's default. Load must run first to set the file path, since Save does
 * nothing without one. A write with save true rewrites the whole file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.Settings
{
    /// <summary>Settings as key/value pairs in a JSON file: Load reads the file (if it is there) and remembers its path for Save.
    /// A write saves at once unless told not to.</summary>
    public class SettingsSystem : ISettingsSystem
    {
        private Dictionary<string, string> m_Values = new Dictionary<string, string>();
        private string m_FilePath = null;

        public void Load(string filePath)
        {
            m_FilePath = filePath;
            m_Values.Clear();
            if (!File.Exists(filePath))
                return;

            // A malformed file is logged and leaves the settings empty, but the path is still
            // kept, so the next save overwrites that file.
            try
            {
                // A file holding only null deserializes to null, so an empty dictionary is used in
                // its place.
                m_Values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? new Dictionary<string, string>();
            }
            catch (JsonException e)
            {
                Debug.LogError($"Could not read the settings file {filePath}: {e.Message}");
            }
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(m_FilePath))
                return;

            string folder = Path.GetDirectoryName(m_FilePath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllText(m_FilePath, JsonConvert.SerializeObject(m_Values, Formatting.Indented));
        }

        public string ReadString(string key, string defaultValue = "")
        {
            return m_Values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public bool ReadBool(string key, bool defaultValue = false)
        {
            return m_Values.TryGetValue(key, out string value) && bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        public int ReadInt(string key, int defaultValue = 0)
        {
            return m_Values.TryGetValue(key, out string value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
        }

        public void WriteString(string key, string value, bool save = true)
        {
            m_Values[key] = value;
            if (save)
                Save();
        }

        public void WriteBool(string key, bool value, bool save = true)
        {
            // bool.ToString writes True or False, which bool.TryParse reads back.
            WriteString(key, value.ToString(), save);
        }

        public void WriteInt(string key, int value, bool save = true)
        {
            // Ints are written and read with the invariant culture, so the stored text does not
            // depend on the machine's culture.
            WriteString(key, value.ToString(CultureInfo.InvariantCulture), save);
        }
    }
}
