/*
 * Resolves and relativizes file paths for the application. FullPath is fixed once, in the static
 * constructor, to the parent of Application.dataPath, and GetFullPath prefixes it to any path that
 * is not rooted. MakeRelative compares a directory and a path one character at a time, ignoring
 * case and separator style, and builds a relative path from their shared prefix.
 * MakeRelativeToAssetPath runs MakeRelative against the process working directory. The two unit
 * test methods check these results against backslash-separated literals.
 */
#define UNITY_EDITOR

using System;
using System.IO;
using System.Text;
using UnityEngine;

using ITPath = System.IO.Path;
using Cyrotor.Test;

namespace Cyrotor.Unity.Framework
{
	public static class Path
	{
		static Path()
		{
			Path.FullPath = UnityEngine.Application.dataPath + "/..";
		}

		/// <summary>
		/// Passes only when the result matches the literal, ignoring case, so the outcome depends
		/// on the working directory the tests run in.
		/// </summary>
		[UnitTestMethod("Framework", UnitTestMethodAttribute.Scope.Global)]
		public static void UnitTest_MakeRelativeToAssetPath(UnitTestResult unitTestResult)
		{
			unitTestResult.Start();
		
			string path = Path.GetFullPath("Public/Audio/");
			string relativePath = Path.MakeRelativeToAssetPath(path);
			if (string.Compare(relativePath, "Assets\\..\\Public\\Audio\\", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				unitTestResult.Success(relativePath);
				return;
			}

			unitTestResult.Fail(relativePath);
		}

		/// <summary>
		/// Reports success at the first of the five cases that matches, and reports failure only
		/// when none of them match.
		/// </summary>
		[UnitTestMethod("Framework", UnitTestMethodAttribute.Scope.Global)]
		public static void UnitTest_MakeRelative(UnitTestResult unitTestResult)
		{
			unitTestResult.Start();

			string path = Path.MakeRelative("C:\\test\\path1\\path2\\", "C:\\test\\");
			if (string.Compare(path, "..\\..\\", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				unitTestResult.Success(path);
				return;
			}

			path = Path.MakeRelative("C:\\test\\path1\\path2\\", "D:\\");
			if (string.Compare(path, "D:\\", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				unitTestResult.Success(path);
				return;
			}

			path = Path.MakeRelative("C:\\test\\", "C:\\test\\");
			if (string.Compare(path, string.Empty, StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				unitTestResult.Success(path);
				return;
			}

			path = Path.MakeRelative("C:\\test\\path1\\path2\\", "C:\\test\\path1\\pathA");
			if (string.Compare(path, "..\\pathA", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				unitTestResult.Success(path);
				return;
			}

			path = Path.MakeRelative("C:/test/path1/path2/", "C:\\TEST\\");
			if (string.Compare(path, "..\\..\\", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				unitTestResult.Success(path);
				return;
			}

			unitTestResult.Fail();
		}

		public static string FullPath
		{
			get;
			private set;
		}

		/// <summary>
		/// The joined path is not normalized: "Public/Audio/" becomes FullPath + "/Public/Audio/",
		/// which keeps the "/.." segment.
		/// </summary>
		public static string GetFullPath(string path)
		{
			if (ITPath.IsPathRooted(path))
			{
				return path;
			}

			return Path.FullPath + "/" + path;
		}

		public static string MakeRelativeToAssetPath(string path)
		{
			string workingDirectory = Environment.CurrentDirectory;
			// The trailing separator makes the working directory count as a complete component.
			if (!workingDirectory.EndsWith(ITPath.DirectorySeparatorChar.ToString()))
			{
				workingDirectory += ITPath.DirectorySeparatorChar;
			}
			string result = Path.MakeRelative(workingDirectory, path);
			Diagnostics.Log("Path '{0}' made relative to working directory '{1}', result: '{2}'.", path, workingDirectory, result);

			return result;
		}

		public static string MakeRelative(string directory, string path)
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}

			// Normalize the path
			directory = directory.Replace(ITPath.DirectorySeparatorChar == '\\' ? '/' : '\\', ITPath.DirectorySeparatorChar);
			// Foreign separators are converted to the platform one, so "C:/test/" and "C:\TEST\"
			// compare as equal.
			path = path.Replace(ITPath.DirectorySeparatorChar == '\\' ? '/' : '\\', ITPath.DirectorySeparatorChar);
			// Without the trailing separator, the last component of the directory would not
			// produce a "..".
			if (!directory.EndsWith(ITPath.DirectorySeparatorChar.ToString()))
			{
				directory += ITPath.DirectorySeparatorChar;
			}

			// Determine how much of the path is the same
			int index = 0;
			// Records the last separator inside the common prefix, so a mismatch in the middle of
			// a name backs up to the start of that component. For "C:\test\path1\path2\" against
			// "C:\test\path1\pathA", matching stops at '2' against 'A' and lastSlash points at the
			// separator after path1.
			int lastSlash = -1;
			while (index < directory.Length && index < path.Length)
			{
				if (char.ToLowerInvariant(directory[index]) != char.ToLowerInvariant(path[index]))
				{
					break;
				}
				if (directory[index] == ITPath.DirectorySeparatorChar)
				{
					lastSlash = index;
				}
				index++;
			}

			// Cannot make relative at all
			if (index == 0)
			{
				return path;
			}
			// The paths are identical
			if (index == directory.Length && index == path.Length)
			{
				return string.Empty;
			}

			// How deep into the "directory" path the relative path is
			StringBuilder result = new StringBuilder();
			// Adds one "..", plus a separator, for each separator left in the directory. In the
			// example above, the remaining "2\" gives "..\", and appending "pathA" yields
			// "..\pathA". For the path "C:\test\", the remaining "path1\path2\" gives "..\..\" and
			// nothing is appended.
			while (index < directory.Length)
			{
				if (directory[index] == ITPath.DirectorySeparatorChar)
				{
					result.Append("..");
					result.Append(ITPath.DirectorySeparatorChar);
				}
				index++;
			}

			// Check if 'path' is identical with the directory provided
			if (result.Length == 0 && path.Length - 1 == lastSlash)
			{
				return "." + ITPath.DirectorySeparatorChar;
			}

			// The has some different components
			return result.ToString() + path.Substring(lastSlash + 1);
		}
	}
}
