/*
 * Keeps text values in a dictionary keyed by normalized slash path. SetValue formats each value
 * with the invariant culture, and GetValue<T> converts it back, returning the default when that
 * fails. Import turns each leaf element of an XML file into a path with its trimmed text, and Save
 * rebuilds the nested elements from the paths.
 */
namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Xml;

	/// <summary>
	/// Values kept under slash-separated paths ("Settings/Audio/MasterVolume"), as text. In a registry
	/// file each path is a chain of nested elements whose innermost one holds the value:
	/// &lt;Registry&gt;&lt;Settings&gt;&lt;Audio&gt;&lt;MasterVolume&gt;0.5&lt;/MasterVolume&gt;...
	/// </summary>
	public class Registry
	{
		private const string RootElementName = "Registry";

		/// <summary>
		/// Ordinal sorting makes Save write the same content in the same order.
		/// </summary>
		private readonly SortedDictionary<string, string> values = new SortedDictionary<string, string>(StringComparer.Ordinal);

		public Registry()
		{
		}

		public void Clear()
		{
			this.values.Clear();
		}

		public bool ContainsKey(StaticString path)
		{
			return this.values.ContainsKey(Registry.Normalize(path));
		}

		/// <summary>
		/// Gets the text under the path, or null when there is none.
		/// </summary>
		public string GetValue(StaticString path)
		{
			string value;
			this.values.TryGetValue(Registry.Normalize(path), out value);
			return value;
		}

		/// <summary>
		/// Gets the value under the path converted to <typeparamref name="T"/>; the default value when there
		/// is none or when it does not convert.
		/// </summary>
		public T GetValue<T>(StaticString path, T defaultValue = default(T))
		{
			string text;
			// A stored empty string still reaches Convert. It stays "" for string, but throws for
			// int, so the default is returned.
			if (!this.values.TryGetValue(Registry.Normalize(path), out text) || text == null)
			{
				return defaultValue;
			}

			try
			{
				return (T)Registry.Convert(text, typeof(T));
			}
			catch (Exception)
			{
				Diagnostics.LogWarning("[Registry] The value '{0}' under '{1}' is not a valid '{2}'.", text, Registry.Normalize(path), typeof(T).Name);
				return defaultValue;
			}
		}

		public void SetValue<T>(StaticString path, T value)
		{
			string key = Registry.Normalize(path);
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentException("The registry path is null or empty.");
			}

			// A null value is stored as an empty string, so the plain GetValue then returns ""
			// rather than null.
			this.values[key] = Registry.Format(value);
		}

		/// <summary>
		/// Reads a registry file into this registry; its values replace those under the same paths.
		/// </summary>
		public bool Import(string fileName)
		{
			if (!File.Exists(fileName))
			{
				return false;
			}

			try
			{
				// With no resolver, external DTDs and entities are not fetched.
				using (XmlReader reader = XmlReader.Create(fileName, new XmlReaderSettings { XmlResolver = null, IgnoreComments = true }))
				{
					XmlDocument document = new XmlDocument();
					document.Load(reader);
					if (document.DocumentElement != null)
					{
						// The root's name is not checked and is not part of any path. Non-element
						// children become null and are skipped by the recursive Import.
						foreach (XmlNode child in document.DocumentElement.ChildNodes)
						{
							this.Import(child as XmlElement, string.Empty);
						}
					}
				}

				return true;
			}
			catch (Exception exception)
			{
				Diagnostics.LogError("[Registry] Failed to read the registry file '{0}': {1}", fileName, exception.Message);
				return false;
			}
		}

		/// <summary>
		/// Writes every value of this registry to a registry file.
		/// </summary>
		public void Save(string fileName)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement(Registry.RootElementName);
			document.AppendChild(root);
			foreach (KeyValuePair<string, string> pair in this.values)
			{
				XmlElement parent = root;
				foreach (string name in pair.Key.Split('/'))
				{
					XmlElement element = null;
					// Reusing a child of the same name lets paths share their prefix. For example,
					// "Settings/Audio/A" and "Settings/Audio/B" sit under one Audio element.
					foreach (XmlNode child in parent.ChildNodes)
					{
						if (child is XmlElement && child.Name == name)
						{
							element = (XmlElement)child;
						}
					}

					if (element == null)
					{
						// Each segment must be a valid XML element name, or CreateElement throws
						// and no file is written.
						element = document.CreateElement(name);
						parent.AppendChild(element);
					}

					parent = element;
				}

				parent.AppendChild(document.CreateTextNode(pair.Value ?? string.Empty));
			}

			string directory = System.IO.Path.GetDirectoryName(fileName);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}

			document.Save(fileName);
		}

		private static object Convert(string text, Type type)
		{
			if (type == typeof(string) || type == typeof(object))
			{
				return text;
			}

			if (type == typeof(StaticString))
			{
				return new StaticString(text);
			}

			if (type.IsEnum)
			{
				// Names match ignoring case, so "low" reads as a member named Low.
				return Enum.Parse(type, text, true);
			}

			if (type == typeof(bool))
			{
				// "true" or "false" is accepted in any case. "1" throws, and GetValue returns the
				// default.
				return bool.Parse(text.Trim());
			}

			// The invariant culture reads "0.5" as one half whatever the machine's locale.
			return System.Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
		}

		private static string Format(object value)
		{
			if (value == null)
			{
				return string.Empty;
			}

			if (value is float)
			{
				// "R" gives text that parses back to the same float or double.
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			}

			if (value is double)
			{
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			}

			IFormattable formattable = value as IFormattable;
			if (formattable != null)
			{
				// Enums take this path and are written as member names, which Convert reads back.
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			}

			return value.ToString();
		}

		private static string Normalize(StaticString path)
		{
			if (StaticString.IsNullOrEmpty(path))
			{
				return string.Empty;
			}

			// For example, "\Settings\Audio/" becomes "Settings/Audio", the form of the keys that
			// Import builds.
			return path.ToString().Replace('\\', '/').Trim('/');
		}

		private void Import(XmlElement element, string prefix)
		{
			if (element == null)
			{
				return;
			}

			string path = (prefix.Length == 0) ? element.Name : (prefix + "/" + element.Name);
			bool hasChildElements = false;
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child is XmlElement)
				{
					hasChildElements = true;
					this.Import((XmlElement)child, path);
				}
			}

			// Only elements without child elements hold values, so text beside child elements is
			// not read.
			if (!hasChildElements)
			{
				// Trimmed, so indentation around a leaf's text is dropped. An empty leaf stores an
				// empty string.
				this.values[path] = element.InnerText.Trim();
			}
		}
	}
}
