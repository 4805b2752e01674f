using System.Collections.Generic;

namespace WorldBuilder.Plugins
{
    public interface IPluginProvider
    {
        /// <summary>
        /// In PluginProvider this is a new list, matched with "is T", and is empty when no plugin
        /// matches.
        /// </summary>
        List<T> GetPlugins<T>() where T : class;

        /// <summary>
        /// In PluginProvider this is null when no plugin matches.
        /// </summary>
        T GetFirstPlugin<T>() where T : class;
    }
}
