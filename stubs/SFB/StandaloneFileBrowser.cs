// Stand-in for StandaloneFileBrowser (SFB), the native file and folder dialogs (see README "Stand-ins"). A dialog is
// answered on the console: it prints its title and reads the chosen path(s) as the next input line, several separated by
// the path separator (':' here); an empty line cancels. As in a real dialog, only existing files (of the filter's
// extensions) or folders can be chosen.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb)
        {
            ExtensionFilter[] filters = string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };
            OpenFilePanelAsync(title, directory, filters, multiselect, cb);
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string[] allowed = extensions?.SelectMany(x => x.Extensions).Select(x => "." + x.TrimStart('.')).ToArray();
            string filter = allowed == null || allowed.Length == 0 || allowed.Contains(".*") ? "" : " (" + string.Join(", ", allowed) + ")";
            cb(Ask(title, "file" + filter, directory, multiselect, path => File.Exists(path)
                && (filter.Length == 0 || allowed.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase)))));
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            cb(Ask(title, "folder", directory, multiselect, Directory.Exists));
        }

        private static string[] Ask(string title, string what, string directory, bool multiselect, Func<string, bool> canBeChosen)
        {
            Console.Out.WriteLine($"{title}: choose {(multiselect ? "one or more " : "a ")}{what} (from {directory}; empty line cancels)");
            string line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                return new string[0];

            string[] paths = line.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(x => Path.GetFullPath(x, !string.IsNullOrEmpty(directory) && Path.IsPathFullyQualified(directory) ? directory : Directory.GetCurrentDirectory())).ToArray();
            foreach (string path in paths.Where(x => !canBeChosen(x)))
                Console.Out.WriteLine($"{title}: {path} can't be chosen here");
            return paths.Where(canBeChosen).Take(multiselect ? int.MaxValue : 1).ToArray();
        }
    }
}
