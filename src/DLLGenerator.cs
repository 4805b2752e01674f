using System.IO;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using UnityEngine;

/// <summary>
/// Compiles C# source files into a DLL, referencing only the assemblies listed in
/// m_AllowedReferences.
/// </summary>
public class DLLGenerator
{
    // Roslyn : Compile C# code at runtime into an assembly
    [SerializeField] 
    private static List<string> m_AllowedReferences = new List<string>()
    {
        "System",
        "UnityEngine",
        "UnityEngine.CoreModule",
        "netstandard",
        "mscorlib",
        "System.Runtime",
        "System.Private.CoreLib",
    };

    /// <summary>
    /// Compile errors do not throw; they are only logged.
    /// </summary>
    public static void GenerateDLL(string assemblyName, List<string> sourceFilePaths, string outputDllPath)
    {
        // Parse the C# code
        var syntaxTrees = new List<SyntaxTree>();
        foreach (var sourceFilePath in sourceFilePaths)
        {
            var code = File.ReadAllText(sourceFilePath);
            // No path is given to ParseText, so diagnostics do not name the source file.
            var syntaxTree = CSharpSyntaxTree.ParseText(code);
            syntaxTrees.Add(syntaxTree);
        }

        // Add metadata references (e.g., mscorlib.dll, System.dll)
        var references = new List<MetadataReference>();
        foreach (var assemblyReference in m_AllowedReferences)
        {
            // Load each assembly that is allowed to run and add the reference to it
            System.Reflection.Assembly assembly = null;
            try
            {
                // A name that cannot be loaded is logged and left out. Exceptions other than
                // IOException propagate.
                assembly = System.Reflection.Assembly.Load(new System.Reflection.AssemblyName(assemblyReference));
            }
            catch (IOException)
            {
            }
            if (assembly != null)
            {
                var location = assembly.Location;
                references.Add(MetadataReference.CreateFromFile(location));
            }
            else
            {
                Debug.LogWarning("Could not load assembly: " + assemblyReference);
            }
        }

        // Create a compilation
        var compilation = CSharpCompilation.Create(
            assemblyName,
            syntaxTrees,
            references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)
        );

        // Emit the compiled code to a DLL file
        var emitResult = compilation.Emit(outputDllPath);

        // Check compilation errors and display them
        if (emitResult.Success)
        {
            Debug.Log("Compilation successful. CIL code saved to: " + outputDllPath);
        }
        else
        {
            Debug.LogError("Compilation failed.");
            // On failure each diagnostic gets its own error entry.
            foreach (var diagnostic in emitResult.Diagnostics)
            {
                Debug.LogError(diagnostic.ToString());
            }
        }
    }
}
