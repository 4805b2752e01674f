/*
 * Stores a per-plugin enabled flag as JSON in a file in the current working directory, loading it
 * lazily once and rewriting it on every change. Both public methods call Load first, so only the
 * first call of either one reads the file. Changes made to the file by other means are not picked
 * up while this static state lives. A plugin with no stored entry counts as enabled, and setting a
 * status adds an entry for that plugin before the whole list is saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WorldBuilder.Plugins
{
    public static class PluginChecker
    {
        [Serializable]
        private class WorldBuilderPluginSettings
        {
            public List<PluginSettings> PluginSettings = new List<PluginSettings>();
        }

        [Serializable]
        private class PluginSettings
        {
            public string Name;
            public bool IsEnabled;
        }

        private const string FILENAME = "worldbuilderplugin.editorpref";

        /// <summary>
        /// Guards Load; once this is true, m_PluginSettings is the only source that is read, and
        /// the file is only written.
        /// </summary>
        private static bool m_IsLoaded = false;
        private static WorldBuilderPluginSettings m_PluginSettings = new WorldBuilderPluginSettings();

        /// <summary>
        /// Resolved against the current directory on every access, so changing that directory
        /// changes which file is read or written.
        /// </summary>
        private static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), FILENAME);

        public static bool IsPluginEnabled(string pluginName)
        {
            Load();

            var name = pluginName;
            var pluginSettings = GetSettingsByName(name);
            // Unknown plugins default to enabled, so a plugin becomes disabled only after
            // SetPluginEnabledStatus stores false for it.
            if (pluginSettings == null)
            {
                return true;
            }

            return pluginSettings.IsEnabled;
        }

        public static void SetPluginEnabledStatus(string pluginName, bool isEnabled)
        {
            Load();

            var name = pluginName;
            var pluginSettings = GetSettingsByName(name);

            // The first change for a name creates its entry; later calls update that same entry
            // instead of adding another.
            if (pluginSettings == null)
            {
                pluginSettings = new PluginSettings();
                pluginSettings.Name = name;
                m_PluginSettings.PluginSettings.Add(pluginSettings);
            }

            pluginSettings.IsEnabled = isEnabled;
            // Saves the full settings object each time, not only the entry that changed.
            Save();
        }

        private static void Load()
        {
            if (m_IsLoaded)
            {
                return;
            }

            if (File.Exists(FilePath))
            {
                var text = File.ReadAllText(FilePath);
                // Replaces the default empty settings with the parsed file; if no file exists, the
                // defaults stay and nothing is written until the first Save.
                m_PluginSettings = JsonUtility.FromJson<WorldBuilderPluginSettings>(text);
            }

            m_IsLoaded = true;
        }

        private static void Save()
        {
            if (File.Exists(FilePath))
            {
                // The old file is removed before WriteAllText creates the new one.
                File.Delete(FilePath);
            }

            var jsonSettings = JsonUtility.ToJson(m_PluginSettings);
            File.WriteAllText(FilePath, jsonSettings);
        }

        private static PluginSettings GetSettingsByName(string name)
        {
            foreach (var settings in m_PluginSettings.PluginSettings)
            {
                // Exact, case-sensitive comparison; when several entries share a name, the first
                // one wins.
                if (settings.Name == name)
                {
                    return settings;
                }
            }

            return null;
        }
    }
}
