using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

// Jobs X2 (compile .cs files to a DLL) and X4 (refuse code that calls a forbidden namespace).
public class ScriptingTests : IDisposable
{
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-scripting-").FullName;

	public void Dispose() => Directory.Delete(m_Folder, true);

	string Compile(string name, string source)
	{
		string file = Path.Combine(m_Folder, name + ".cs");
		File.WriteAllText(file, source);
		string dll = Path.Combine(m_Folder, name + ".dll");
		DLLGenerator.GenerateDLL(name, new List<string> { file }, dll);
		return dll;
	}

	const string k_Mover = "using UnityEngine; public class Mover : MonoBehaviour { void Update() { transform.position += Vector3.up * Time.deltaTime; } }";
	const string k_Deleter = "public class Deleter { public void Run(string path) { System.IO.File.Delete(path); } }";

	[Fact]
	public void DLLGenerator_compiles_a_source_file_into_a_behaviour_assembly()
	{
		Assembly assembly = Assembly.LoadFrom(Compile("MoverScript", k_Mover));
		Type mover = assembly.GetType("Mover");
		Assert.True(typeof(UnityEngine.MonoBehaviour).IsAssignableFrom(mover));
	}

	[Fact]
	public void UnsafeCodeAnalyzer_refuses_source_calling_a_forbidden_namespace()
	{
		var analyzer = new UnsafeCodeAnalyzer(new List<string> { "System.IO", "System.Diagnostics" });
		Assert.True(analyzer.ContainsUnsafeCode(k_Deleter));
		Assert.False(analyzer.ContainsUnsafeCode(k_Mover));
	}

	[Fact]
	public void CILInspector_refuses_a_dll_calling_a_forbidden_namespace()
	{
		var inspector = new CILInspector(new List<string> { "System.IO" });
		Assert.True(inspector.InspectAssemblyForForbiddenAccess(Compile("DeleterScript", k_Deleter)));
		Assert.False(inspector.InspectAssemblyForForbiddenAccess(Compile("SafeMoverScript", k_Mover)));
	}
}
