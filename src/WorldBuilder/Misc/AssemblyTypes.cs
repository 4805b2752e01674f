using System;
using System.Linq;
using System.Reflection;

namespace WorldBuilder.Misc
{
    /// <summary>The types of an assembly that can be loaded.</summary>
    public static class AssemblyTypes
    {
        /// <summary>All types of the assembly; where some of them can't be loaded (a missing dependency), the others.</summary>
        public static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
