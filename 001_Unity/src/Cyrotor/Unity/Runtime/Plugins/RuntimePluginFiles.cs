/*
 * Turns a plugin's file names into the paths to load, kept in the order the names are listed. A
 * name with a wildcard becomes all its matches, sorted. A name without one must name a file that
 * exists.
 */
namespace Cyrotor.Unity.Runtime.Plugins
{
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// Finds the files a plugin names, relative to its module's directory. A name may hold wildcards
	/// ("Databases/*.xml") and "$(Language)", which stands for the active language.
	/// </summary>
	internal static class RuntimePluginFiles
	{
		public static string[] Find(RuntimeModule runtimeModule, string[] filePaths, string language = null)
		{
			List<string> files = new List<string>();
			// With no names the result is an empty array, so a plugin without FilePath elements
			// loads nothing and does not fail.
			if (filePaths == null)
			{
				return files.ToArray();
			}

			string directory = runtimeModule.DirectoryName ?? string.Empty;
			foreach (string filePath in filePaths)
			{
				if (string.IsNullOrEmpty(filePath))
				{
					continue;
				}

				string path = filePath.Trim();
				if (language != null)
				{
					path = path.Replace("$(Language)", language);
				}

				path = System.IO.Path.Combine(directory, path.Replace('\\', '/'));
				string fileName = System.IO.Path.GetFileName(path);
				// Only the last segment may hold wildcards. A missing folder gives no files and
				// raises no error, unlike a missing plain file.
				if (fileName.IndexOfAny(new char[] { '*', '?' }) >= 0)
				{
					string folder = System.IO.Path.GetDirectoryName(path);
					if (Directory.Exists(folder))
					{
						string[] matches = Directory.GetFiles(folder, fileName);
						// An ordinal sort makes the load order independent of how the file system
						// lists the files.
						System.Array.Sort(matches, System.StringComparer.Ordinal);
						files.AddRange(matches);
					}
				}
				else if (File.Exists(path))
				{
					files.Add(path);
				}
				else
				{
					throw new RuntimePluginLoadException(string.Format("The file '{0}' of runtime module '{1}' does not exist.", path, runtimeModule.Name));
				}
			}

			return files.ToArray();
		}
	}
}
