using System.IO;
using UnityEngine;

namespace WorldBuilder.Core.Utils
{
	/// <summary>A helper class for working with directories and files.</summary>
	public static class FileHelper
	{
		/// <summary>
		/// Copies the tree recursively without Unity .meta files. CopyTo throws if a target file
		/// already exists.
		/// </summary>
		public static void CopyDirectory(string sourceDir, string destinationDir)
		{
			// Get information about the source directory
			var dir = new DirectoryInfo(sourceDir);

			// Check if the source directory exists
			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException($"Source directory not found: {dir.FullName}");
			}

			// Cache directories before we start copying
			DirectoryInfo[] dirs = dir.GetDirectories();

			// Create the destination directory
			Directory.CreateDirectory(destinationDir);

			// Get the files in the source directory and copy to the destination directory
			foreach (FileInfo file in dir.GetFiles())
			{
				if (file.FullName.EndsWith(".meta"))
                {
					continue;
                }

				string targetFilePath = Path.Combine(destinationDir, file.Name);
				file.CopyTo(targetFilePath);
			}

			// Recursively copy subdirectories
			foreach (DirectoryInfo subDir in dirs)
			{
				string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
				CopyDirectory(subDir.FullName, newDestinationDir);
			}
		}

		/// <summary>
		/// Returns false if the file is missing, unreadable or empty, or parses to null. The early
		/// returns leave result unchanged.
		/// </summary>
		public static bool TryLoadJson<T>(string path, ref T result)
		{
			if (!File.Exists(path))
			{
				return false;
			}

			string json;

			try
			{
				json = File.ReadAllText(path);

			}
			catch
			{
				return false;
			}

			if (string.IsNullOrEmpty(json))
            {
				return false;
            }


			// Malformed JSON throws here, since this call is outside the try.
			result = JsonUtility.FromJson<T>(json);

			return result != null;
		}
	}
} 
