/*
 * Each test writes C# source into a per-test temporary folder, which is also the folder
 * PlayerLoop.Reset gets. Where a DLL is needed it compiles the source with DLLGenerator, then
 * hands the source or the DLL to the class under test. The constructor routes every Unity log
 * message into m_Log, so the console test can assert what was printed and in what order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The C# console's interpreter, .cs files compiled to a DLL, a behaviour from a loaded assembly added to a GameObject,
// and code that calls a forbidden namespace refused.
[Collection("Player")]
public class ScriptingTests : IDisposable
{
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-scripting-").FullName;
	/// <summary>
	/// Message text with its log type, in arrival order; the stack trace is dropped.
	/// </summary>
	readonly List<(string, LogType)> m_Log = new List<(string, LogType)>();

	public ScriptingTests()
	{
		PlayerLoop.Reset(m_Folder);
		Application.logMessageReceivedThreaded += (text, stack, type) => m_Log.Add((text, type));
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		Directory.Delete(m_Folder, true);
	}

	/// <summary>
	/// Writes name.cs and compiles that one file into name.dll beside it; the tests pass different
	/// names, so each DLL is a file of its own.
	/// </summary>
	string Compile(string name, string source)
	{
		string file = Path.Combine(m_Folder, name + ".cs");
		File.WriteAllText(file, source);
		string dll = Path.Combine(m_Folder, name + ".dll");
		DLLGenerator.GenerateDLL(name, new List<string> { file }, dll);
		return dll;
	}

	/// <summary>
	/// Mover moves its object up by one unit per second of Time.deltaTime; Deleter calls into
	/// System.IO, the namespace the analyzer and inspector tests forbid.
	/// </summary>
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

	[Fact]
	public void DynamicBehaviourLoader_adds_a_behaviour_of_a_compiled_file_that_then_runs()
	{
		var target = new GameObject("Target");
		var loader = new GameObject("Loader").AddComponent<DynamicBehaviourLoader>();
		loader.LoadAssemblyFromPath(Compile("MoverBehaviour", k_Mover));
		loader.AddBehaviourToGameObject(target, "Mover");
		PlayerLoop.RunFrames(60);

		Assert.Equal("Mover", target.GetComponents<MonoBehaviour>()[0].GetType().Name);
		// Sixty frames of deltaTime must add up to about one second for the object to reach y near
		// 1, hence the range 0.9 to 1.1.
		Assert.InRange(target.transform.position.y, 0.9f, 1.1f);
	}

	[Fact]
	public void CSharpRepl_runs_a_line_a_multi_line_block_and_a_Main_and_logs_compile_errors()
	{
		var repl = new CSharpRepl();
		repl.Interpret("UnityEngine.Debug.Log(6 * 7);");
		repl.Interpret(".multi-line");
		repl.Interpret("int x = 5;");
		repl.Interpret("UnityEngine.Debug.Log(\"x=\" + x * 2);");
		// After .multi-line, lines are only gathered, so x=10 is not yet logged; the second
		// .multi-line runs the gathered block.
		Assert.DoesNotContain(("x=10", LogType.Log), m_Log);
		repl.Interpret(".multi-line");
		// A class with Main is run through Main with an empty args array, so it logs 0 + 1 = 1.
		repl.Interpret("class Program { static void Main(string[] args) { UnityEngine.Debug.Log(args.Length + 1); } }");
		repl.Interpret("UnityEngine.Debug.Log(undefinedName);");

		Assert.Equal(new[] { "42", "x=10", "1" }, m_Log.FindAll(l => l.Item2 == LogType.Log).ConvertAll(l => l.Item1));
		// The undefined name fails to compile; the REPL logs an error with code CS0103 instead of
		// throwing.
		Assert.Contains(m_Log, l => l.Item2 == LogType.Error && l.Item1.Contains("CS0103"));
	}
}
