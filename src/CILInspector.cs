using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Analyze CIL code (MSIL) to detect unsafe operations
public class CILInspector
{
    /// <summary>
    /// Entries are namespace prefixes, so an entry such as System.IO also matches its
    /// sub-namespaces.
    /// </summary>
    private readonly List<string> forbiddenNamespaces;

    public CILInspector(List<string> forbiddenNamespaces)
    {
        this.forbiddenNamespaces = forbiddenNamespaces;
    }

    // Inspect CIL code of an assembly DLL for unsafe access
    public bool InspectAssemblyForForbiddenAccess(string assemblyPath)
    {
        // Load assembly or module and iterate through types
        var assembly = Assembly.LoadFrom(assemblyPath);
        foreach (var type in assembly.GetTypes())
        {
            // DeclaredOnly visits each method once per declaring type. Passing Static to
            // GetConstructors also returns the static constructor.
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly).Cast<MethodBase>()
                .Concat(type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)))
            {
                // Abstract and extern methods have no body and are skipped.
                var ilBytes = method.GetMethodBody()?.GetILAsByteArray();
                if (ilBytes == null)
                    continue;

                // Check CIL for call instructions
                for (int i = 0; i < ilBytes.Length; i++)
                {
                    byte opcode = ilBytes[i];
                    // The check i + 4 < Length keeps the four token bytes after the opcode inside
                    // the array. ldftn and ldvirtftn are two-byte opcodes, recognised by their
                    // 0xFE prefix.
                    if ((opcode == 0x28 || opcode == 0x6F || opcode == 0x73 || ((opcode == 0x06 || opcode == 0x07) && i > 0 && ilBytes[i - 1] == 0xFE)) && i + 4 < ilBytes.Length)  // Call, newobj and ldftn/ldvirtftn opcodes
                    {
                        int token = BitConverter.ToInt32(ilBytes, i + 1);
                        // A value that does not resolve to a method is skipped rather than ending
                        // the scan.
                        MethodBase calledMethod; try { calledMethod = method.Module.ResolveMethod(token); } catch (ArgumentException) { continue; }

                        // Check if the called method is forbidden
                        foreach (var forbiddenNamespace in forbiddenNamespaces)
                        {
                            if (calledMethod.DeclaringType?.Namespace?.StartsWith(forbiddenNamespace) == true)
                            {
                                // The scan stops at the first match.
                                return true;  // Unsafe CIL code detected
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
}
