namespace WorldBuilder.Parameter
{
    /// <summary>Named values the program sets at run time (e.g. whether test mode is active).</summary>
    public interface IParameterSystem
    {
        /// <summary>
        /// A key never written reads as defaultValue, which is false when omitted.
        /// </summary>
        void WriteBool(string key, bool value);
        bool ReadBool(string key, bool defaultValue = false);
    }
}
