namespace Cyrotor.Xml
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using Cyrotor.Xml.Serialization;

	/// <summary>
	/// Reads what XmlWriter writes: typed attributes and elements, version attributes and
	/// IXmlSerializable elements, over a System.Xml reader.
	/// An element entered with ReadStartElement is left with ReadEndElement, whether it was empty
	/// or not: an empty element has no end tag, and ReadEndElement then reads nothing.
	/// </summary>
	public class XmlReader : IDisposable
	{
		private readonly Stack<OpenElement> openElements = new Stack<OpenElement>();

		private readonly bool ownsReader;

		// Counts the moves of the reader, to tell whether it is still on the same node.
		private long position;

		private long versionPosition = -1;

		private int versionIndex;

		public XmlReader(System.Xml.XmlReader reader) : this(reader, false)
		{
		}

		private XmlReader(System.Xml.XmlReader reader, bool ownsReader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			this.Reader = reader;
			this.ownsReader = ownsReader;
		}

		/// <summary>
		/// The System.Xml reader underneath.
		/// </summary>
		public System.Xml.XmlReader Reader { get; private set; }

		public string LocalName
		{
			get
			{
				this.Reader.MoveToContent();
				return this.Reader.LocalName;
			}
		}

		public string Name
		{
			get
			{
				this.Reader.MoveToContent();
				return this.Reader.Name;
			}
		}

		public bool EOF
		{
			get
			{
				return this.Reader.EOF;
			}
		}

		public static XmlReader Create(Stream stream)
		{
			return new XmlReader(System.Xml.XmlReader.Create(stream, XmlReader.CreateSettings(false)), true);
		}

		public static XmlReader Create(TextReader textReader)
		{
			return new XmlReader(System.Xml.XmlReader.Create(textReader, XmlReader.CreateSettings(false)), true);
		}

		public static XmlReader Create(string fileName)
		{
			return new XmlReader(System.Xml.XmlReader.Create(fileName, XmlReader.CreateSettings(true)), true);
		}

		public void Close()
		{
			this.Reader.Close();
		}

		public void Dispose()
		{
			if (this.ownsReader)
			{
				this.Reader.Dispose();
			}
		}

		public string GetAttribute(string name)
		{
			this.Reader.MoveToContent();
			return this.Reader.GetAttribute(name);
		}

		/// <summary>
		/// The attribute's value, or default(T) if the current element has no such attribute.
		/// </summary>
		public T GetAttribute<T>(string name)
		{
			return this.GetAttribute<T>(name, default(T));
		}

		public T GetAttribute<T>(string name, T defaultValue)
		{
			string value = this.GetAttribute(name);
			if (value == null)
			{
				return defaultValue;
			}

			return XmlReader.Parse<T>(value);
		}

		/// <summary>
		/// Reads the next version attribute that XmlWriter.WriteVersionAttribute wrote on the
		/// current element (a derived class and its base each write one, in the same order as
		/// they read them); 1 for an element that has none.
		/// </summary>
		public int ReadVersionAttribute()
		{
			this.Reader.MoveToContent();
			if (this.versionPosition != this.position)
			{
				this.versionPosition = this.position;
				this.versionIndex = 0;
			}

			string value = this.Reader.GetAttribute(XmlWriter.GetVersionAttributeName(this.versionIndex++));
			if (value == null)
			{
				return 1;
			}

			return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public bool IsStartElement()
		{
			return this.Reader.IsStartElement();
		}

		public bool IsStartElement(string name)
		{
			return this.Reader.IsStartElement(name);
		}

		public bool IsEmptyElement()
		{
			this.Reader.MoveToContent();
			return this.Reader.IsEmptyElement;
		}

		public void ReadStartElement()
		{
			this.Reader.MoveToContent();
			this.EnterElement(null);
		}

		public void ReadStartElement(string name)
		{
			this.Reader.MoveToContent();
			this.EnterElement(name);
		}

		/// <summary>
		/// Leaves the element last entered with ReadStartElement: reads what is left of its
		/// content and its end tag (nothing if it was empty).
		/// </summary>
		public void ReadEndElement()
		{
			this.LeaveElement(null);
		}

		/// <summary>
		/// Leaves the element of this name last entered with ReadStartElement, and any element
		/// entered inside it.
		/// </summary>
		public void ReadEndElement(string name)
		{
			this.LeaveElement(name);
		}

		public void Skip()
		{
			this.Reader.MoveToContent();
			this.Reader.Skip();
			this.position++;
		}

		/// <summary>
		/// Skips the current element if it bears this name.
		/// </summary>
		public void Skip(string name)
		{
			if (this.Reader.IsStartElement(name))
			{
				this.Skip();
			}
		}

		public string ReadElementString(string name)
		{
			this.Reader.MoveToContent();
			string value = this.Reader.ReadElementContentAsString(name, string.Empty);
			this.position++;
			return value;
		}

		public T ReadElementString<T>(string name)
		{
			return XmlReader.Parse<T>(this.ReadElementString(name));
		}

		/// <summary>
		/// Reads the text at the reader's place (the content of the element just entered).
		/// </summary>
		public string ReadString()
		{
			string value = string.Empty;
			if (this.Reader.NodeType == System.Xml.XmlNodeType.Element)
			{
				if (this.Reader.IsEmptyElement)
				{
					return value;
				}

				this.Reader.Read();
			}

			while (this.Reader.NodeType == System.Xml.XmlNodeType.Text || this.Reader.NodeType == System.Xml.XmlNodeType.CDATA || this.Reader.NodeType == System.Xml.XmlNodeType.SignificantWhitespace || this.Reader.NodeType == System.Xml.XmlNodeType.Whitespace)
			{
				value += this.Reader.Value;
				this.Reader.Read();
			}

			this.position++;
			return value;
		}

		public T ReadString<T>()
		{
			return XmlReader.Parse<T>(this.ReadString());
		}

		/// <summary>
		/// Reads an element that XmlWriter.WriteElementSerializable wrote: creates the object
		/// (of the type the element is named after, or T) and lets it read itself.
		/// </summary>
		public T ReadElementSerializable<T>() where T : IXmlSerializable
		{
			T value = default(T);
			this.ReadElementSerializable<T>(null, ref value);
			return value;
		}

		/// <summary>
		/// Reads the element of this name, as ReadElementSerializable&lt;T&gt;() does.
		/// </summary>
		public T ReadElementSerializable<T>(string name) where T : IXmlSerializable
		{
			T value = default(T);
			this.ReadElementSerializable<T>(name, ref value);
			return value;
		}

		/// <summary>
		/// Reads an element into value; a null value is created first.
		/// </summary>
		public void ReadElementSerializable<T>(ref T value) where T : IXmlSerializable
		{
			this.ReadElementSerializable<T>(null, ref value);
		}

		public void ReadElementSerializable<T>(string name, ref T value) where T : IXmlSerializable
		{
			this.Reader.MoveToContent();
			if (name != null && !this.Reader.IsStartElement(name))
			{
				throw new System.Xml.XmlException(string.Format("Element '{0}' expected, '{1}' found.", name, this.Reader.Name));
			}

			if (this.Reader.NodeType != System.Xml.XmlNodeType.Element)
			{
				throw new System.Xml.XmlException(string.Format("Element expected, {0} '{1}' found.", this.Reader.NodeType, this.Reader.Name));
			}

			if (this.Reader.GetAttribute("nil", XmlWriter.XmlSchemaInstanceNamespace) == "true")
			{
				// XmlWriter writes a null object as a nil element.
				this.Skip();
				value = default(T);
				return;
			}

			if (value == null)
			{
				value = (T)XmlReader.CreateInstance(typeof(T), System.Xml.XmlConvert.DecodeName(this.Reader.LocalName));
			}

			int depth = this.Reader.Depth;
			int openCount = this.openElements.Count;
			long start = this.position;
			value.ReadXml(this);

			// Closes the element of the object, and what the object left open inside it.
			while (this.openElements.Count > openCount)
			{
				OpenElement element = this.openElements.Peek();
				this.LeaveElement(element.Name);
			}

			this.Reader.MoveToContent();
			if (this.position == start && this.Reader.NodeType == System.Xml.XmlNodeType.Element && this.Reader.Depth == depth)
			{
				// The object read its attributes only.
				this.Skip();
			}
		}

		internal static T Parse<T>(string value)
		{
			return (T)XmlReader.Parse(typeof(T), value);
		}

		internal static object Parse(Type type, string value)
		{
			if (type == typeof(string))
			{
				return value;
			}

			if (type == typeof(StaticString))
			{
				return (StaticString)value;
			}

			Type underlyingType = Nullable.GetUnderlyingType(type);
			if (underlyingType != null)
			{
				return string.IsNullOrEmpty(value) ? null : XmlReader.Parse(underlyingType, value);
			}

			if (type.IsEnum)
			{
				return Enum.Parse(type, value, true);
			}

			if (type == typeof(bool))
			{
				string trimmed = value.Trim();
				if (trimmed == "1")
				{
					return true;
				}

				if (trimmed == "0")
				{
					return false;
				}

				return bool.Parse(trimmed);
			}

			if (typeof(IConvertible).IsAssignableFrom(type))
			{
				return Convert.ChangeType(value.Trim(), type, CultureInfo.InvariantCulture);
			}

			// A type converted from a simple value (e.g. GameEntityGUID from its ulong).
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == type)
				{
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == 1 && (parameters[0].ParameterType == typeof(string) || parameters[0].ParameterType.IsPrimitive))
					{
						return method.Invoke(null, new object[] { XmlReader.Parse(parameters[0].ParameterType, value) });
					}
				}
			}

			TypeConverter converter = TypeDescriptor.GetConverter(type);
			if (converter != null && converter.CanConvertFrom(typeof(string)))
			{
				return converter.ConvertFromInvariantString(value);
			}

			throw new InvalidCastException(string.Format("Cannot read a value of type {0} from '{1}'.", type, value));
		}

		private static object CreateInstance(Type type, string elementName)
		{
			Type instanceType = type;
			Type namedType = XmlReader.FindType(elementName);
			if (namedType != null && type.IsAssignableFrom(namedType) && !namedType.IsAbstract && !namedType.IsInterface)
			{
				instanceType = namedType;
			}

			if (instanceType.IsAbstract || instanceType.IsInterface)
			{
				throw new System.Xml.XmlException(string.Format("Cannot create an object of type {0} for element '{1}'.", type, elementName));
			}

			if (instanceType.IsValueType || instanceType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(instanceType, true);
			}

			// A type made only with arguments (e.g. a name) is left to its ReadXml to fill in.
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(instanceType);
		}

		internal static Type FindType(string fullName)
		{
			if (string.IsNullOrEmpty(fullName))
			{
				return null;
			}

			Type type = Type.GetType(fullName, false);
			if (type != null)
			{
				return type;
			}

			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(fullName, false);
				if (type != null)
				{
					return type;
				}
			}

			return null;
		}

		private static System.Xml.XmlReaderSettings CreateSettings(bool closeInput)
		{
			return new System.Xml.XmlReaderSettings
			{
				XmlResolver = null,
				IgnoreComments = true,
				IgnoreWhitespace = true,
				IgnoreProcessingInstructions = true,
				CloseInput = closeInput,
			};
		}

		private void EnterElement(string name)
		{
			if (this.Reader.NodeType != System.Xml.XmlNodeType.Element)
			{
				throw new System.Xml.XmlException(string.Format("Element '{0}' expected, {1} '{2}' found.", name, this.Reader.NodeType, this.Reader.Name));
			}

			if (name != null && this.Reader.Name != name)
			{
				throw new System.Xml.XmlException(string.Format("Element '{0}' expected, '{1}' found.", name, this.Reader.Name));
			}

			OpenElement element = new OpenElement();
			element.Name = this.Reader.Name;
			element.Depth = this.Reader.Depth;
			element.IsEmpty = this.Reader.IsEmptyElement;
			this.Reader.Read();
			this.position++;
			element.Position = this.position;
			this.openElements.Push(element);
		}

		private void LeaveElement(string name)
		{
			this.Reader.MoveToContent();

			// Finds the element to leave: the last one entered (of this name) that is still open,
			// or that is empty and was entered just now.
			OpenElement[] elements = this.openElements.ToArray();
			int index = -1;
			for (int i = 0; i < elements.Length; i++)
			{
				OpenElement element = elements[i];
				if (name != null && element.Name != name)
				{
					continue;
				}

				bool open = !element.IsEmpty && (this.Reader.Depth > element.Depth || (this.Reader.Depth == element.Depth && this.Reader.NodeType == System.Xml.XmlNodeType.EndElement));
				bool fresh = element.IsEmpty && element.Position == this.position;
				if (open || fresh)
				{
					index = i;
					break;
				}

				if (name == null && !element.IsEmpty)
				{
					// An open element that was left another way (skipped): nothing to leave.
					break;
				}
			}

			if (index < 0)
			{
				if (name == null)
				{
					if (this.openElements.Count > 0)
					{
						this.openElements.Pop();
					}

					if (this.Reader.NodeType == System.Xml.XmlNodeType.EndElement)
					{
						this.Reader.ReadEndElement();
						this.position++;
					}
				}
				else if (this.Reader.NodeType == System.Xml.XmlNodeType.EndElement && this.Reader.Name == name)
				{
					this.Reader.ReadEndElement();
					this.position++;
				}

				return;
			}

			for (int i = 0; i <= index; i++)
			{
				this.openElements.Pop();
			}

			OpenElement left = elements[index];
			if (left.IsEmpty)
			{
				return;
			}

			while (!(this.Reader.NodeType == System.Xml.XmlNodeType.EndElement && this.Reader.Depth == left.Depth) && !this.Reader.EOF)
			{
				this.Reader.Skip();
				this.Reader.MoveToContent();
			}

			this.Reader.ReadEndElement();
			this.position++;
		}

		private struct OpenElement
		{
			public string Name;
			public int Depth;
			public bool IsEmpty;
			public long Position;
		}
	}
}
