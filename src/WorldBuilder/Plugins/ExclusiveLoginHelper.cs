/*
 * Picks the login plugin that claims exclusivity: the first one in list order whose Features value
 * has bit 27 set. Returns null when no plugin has that bit or the list is empty.
 */
using System.Collections.Generic;

namespace WorldBuilder.Plugins
{
    public static class ExlusiveLoginHelper
    {
        private const ulong EXCLUSIVE_LOGIN = 1 << 27;

        public static ILogin FindExclusivePlugin(List<ILogin> loginPlugins)
        {
            foreach (var plugin in loginPlugins)
            {
                if (((ulong)(plugin as PluginBase).Features & EXCLUSIVE_LOGIN) != 0)
                {
                    return plugin;
                }
            }

            return null;
        }
    }
}
