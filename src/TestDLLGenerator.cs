/*
 * Adds an editor context-menu command to a component that compiles one fixed C# source file into a
 * library at a fixed output path.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestDLLGenerator: MonoBehaviour
{
    [ContextMenu("Test Compiler")]
    private void Test()
    {
        var assemblyName = "TestAssembly"; 
        
        var sourceFiles = new List<string>();
        sourceFiles.Add(@"C:\Users\devuser\Desktop\Roslyn4Unity\MoveCube.cs");
        
        var outputDllPath = @"C:\Users\devuser\Desktop\Roslyn4Unity\output.dll";
        
        // Compile errors are written to the console, not returned.
        DLLGenerator.GenerateDLL(assemblyName, sourceFiles, outputDllPath);
    }
}
