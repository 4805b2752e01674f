using System.Collections.Generic;

namespace WorldBuilder.Core.Localization
{
    /// <summary>Turns localization keys into the text of the current language.</summary>
    public interface ILocalizationSystem
    {
        /// <summary>
        /// parameters defaults to null, so a key alone can be passed.
        /// </summary>
        string Localize(string key, Dictionary<string, string> parameters = null);
    }
}

// Imported by UIExportPageController; nothing in it is used.
namespace WorldBuilder.Localization
{
}
