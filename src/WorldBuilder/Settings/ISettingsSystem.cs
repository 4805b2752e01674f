namespace WorldBuilder.Settings
{
    /// <summary>Named settings kept in a file (the builder's settings, a project's settings).</summary>
    public interface ISettingsSystem
    {
        string ReadString(string key, string defaultValue = "");
        bool ReadBool(string key, bool defaultValue = false);
        int ReadInt(string key, int defaultValue = 0);

        /// <summary>
        /// With save set to false, several writes can be stored with one later Save call.
        /// </summary>
        void WriteString(string key, string value, bool save = true);
        void WriteBool(string key, bool value, bool save = true);
        void WriteInt(string key, int value, bool save = true);

        void Save();
    }
}
