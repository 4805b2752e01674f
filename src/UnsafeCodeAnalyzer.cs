/*
 * Flags C# source text, parsed but not compiled, when any using directive, object creation type or
 * invocation target, taken as written, starts with one of the configured namespace prefixes; the
 * first match ends the scan.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

// Analyze C# AST to prevent unsafe code
public class UnsafeCodeAnalyzer
{
    private readonly List<string> forbiddenNamespaces;

    public UnsafeCodeAnalyzer(List<string> forbiddenNamespaces)
    {
        this.forbiddenNamespaces = forbiddenNamespaces;
    }

    public bool ContainsUnsafeCode(string code)
    {
        var tree = CSharpSyntaxTree.ParseText(code);
        var root = tree.GetRoot();
        foreach (var node in root.DescendantNodes())
        {
            if (node is UsingDirectiveSyntax usingDirective && usingDirective.Name != null && IsMethodUnsafe(usingDirective.Name.ToString()))
            {
                return true;
            }
            if (node is ObjectCreationExpressionSyntax creation && IsMethodUnsafe(creation.Type.ToString()))
            {
                return true;
            }
            if (node is InvocationExpressionSyntax invocation)
            {
                // For a call like System.IO.File.Delete(p) this is "System.IO.File.Delete", which
                // a "System.IO" prefix matches.
                string methodName = invocation.Expression.ToString();
                if (IsMethodUnsafe(methodName))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool IsMethodUnsafe(string methodName)
    {
        foreach (var forbiddenNamespace in forbiddenNamespaces)
        {
            // StartsWith on plain text, so prefix "System.IO" also matches "System.IOX"; an empty
            // prefix list flags nothing.
            if (methodName.StartsWith(forbiddenNamespace))
            {
                return true;
            }
        }
        return false;
    }
}
