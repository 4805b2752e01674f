using System.Collections.Generic;

namespace WorldBuilder.Parameter
{
    /// <summary>The global parameters, kept in memory while the program runs.</summary>
    public class ParameterSystem : IParameterSystem
    {
        /// <summary>
        /// Keys compare ordinally and case-sensitively, so "TestMode" and "testmode" are separate
        /// flags.
        /// </summary>
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

        public void WriteBool(string key, bool value)
        {
            // The indexer overwrites an existing key instead of throwing as Add would, so the last
            // write wins.
            m_Bools[key] = value;
        }

        public bool ReadBool(string key, bool defaultValue = false)
        {
            return m_Bools.TryGetValue(key, out bool value) ? value : defaultValue;
        }
    }
}
