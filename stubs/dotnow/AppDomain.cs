// Stand-in for dotnow, the CIL interpreter that runs compiled C# modules inside a Unity player that can't load code
// at run time. Here the .NET runtime runs them: an AppDomain loads each module as an assembly of its own, and the
// module hands out its real types, whose methods are invoked and whose behaviours are added as they are.
using System.IO;
using System.Reflection;
using dotnow.Reflection;

namespace dotnow
{
	public class AppDomain
	{
		/// <summary>Loads the module in the stream; with throwOnUnresolved, a module whose references can't be found is refused.</summary>
		public CLRModule LoadModuleStream(Stream input, bool throwOnUnresolved, bool debug)
		{
			var bytes = new MemoryStream();
			input.CopyTo(bytes);
			Assembly assembly = Assembly.Load(bytes.ToArray());
			if (throwOnUnresolved)
			{
				foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
					Assembly.Load(reference);
			}

			return new CLRModule(assembly);
		}
	}
}

namespace dotnow.Reflection
{
	/// <summary>A loaded module: its assembly's name and types.</summary>
	public class CLRModule
	{
		readonly Assembly m_Assembly;

		public CLRModule(Assembly assembly)
		{
			m_Assembly = assembly;
		}

		public AssemblyName AssemblyName => m_Assembly.GetName();

		public System.Type[] GetTypes() => m_Assembly.GetTypes();
	}
}
