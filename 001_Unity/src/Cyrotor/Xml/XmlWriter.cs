/*
 * Wraps a System.Xml writer to write elements, typed attributes and text in invariant-culture
 * form, version attributes, and objects that write themselves. The versionIndex field counts the
 * version attributes written on the current element: each WriteVersionAttribute call takes the
 * next name, and starting or ending an element resets the count. An object is written as an
 * element named after its encoded runtime type and holding what its WriteXml writes, or as an
 * xsi:nil element when it is null. Writers made by Create belong to this object and are disposed
 * with it.
 */
namespace Cyrotor.Xml
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using Cyrotor.Xml.Serialization;

	/// <summary>
	/// Writes typed attributes and elements, version attributes and IXmlSerializable elements
	/// over a System.Xml writer, in the form XmlReader reads back.
	/// </summary>
	public class XmlWriter : IDisposable
	{
		private readonly bool ownsWriter;

		// How many version attributes the current element has got.
		private int versionIndex;

		public XmlWriter(System.Xml.XmlWriter writer) : this(writer, false)
		{
		}

		private XmlWriter(System.Xml.XmlWriter writer, bool ownsWriter)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			this.Writer = writer;
			this.ownsWriter = ownsWriter;
		}

		/// <summary>
		/// The System.Xml writer underneath.
		/// </summary>
		public System.Xml.XmlWriter Writer { get; private set; }

		public static XmlWriter Create(Stream stream)
		{
			// CloseOutput is false, so disposing leaves the caller's stream open; only the file
			// overload closes what it opened.
			return new XmlWriter(System.Xml.XmlWriter.Create(stream, XmlWriter.CreateSettings(false)), true);
		}

		public static XmlWriter Create(TextWriter textWriter)
		{
			return new XmlWriter(System.Xml.XmlWriter.Create(textWriter, XmlWriter.CreateSettings(false)), true);
		}

		public static XmlWriter Create(StringBuilder output)
		{
			return new XmlWriter(System.Xml.XmlWriter.Create(output, XmlWriter.CreateSettings(false)), true);
		}

		public static XmlWriter Create(string fileName)
		{
			return new XmlWriter(System.Xml.XmlWriter.Create(fileName, XmlWriter.CreateSettings(true)), true);
		}

		public void Close()
		{
			this.Writer.Close();
		}

		public void Flush()
		{
			this.Writer.Flush();
		}

		public void Dispose()
		{
			if (this.ownsWriter)
			{
				this.Writer.Dispose();
			}
			else
			{
				// A writer passed in by the caller is not disposed, but its buffered output is
				// pushed through so the caller sees it.
				this.Writer.Flush();
			}
		}

		public void WriteStartElement(string name)
		{
			this.Writer.WriteStartElement(name);
			// Each new element starts its count at zero, so its first version attribute is named
			// "Version".
			this.versionIndex = 0;
		}

		public void WriteEndElement()
		{
			this.Writer.WriteEndElement();
			this.versionIndex = 0;
		}

		public void WriteAttributeString(string name, string value)
		{
			this.Writer.WriteAttributeString(name, value);
		}

		public void WriteAttributeString<T>(string name, T value)
		{
			this.Writer.WriteAttributeString(name, XmlWriter.Format(value));
		}

		public void WriteElementString(string name, string value)
		{
			this.Writer.WriteElementString(name, value);
			this.versionIndex = 0;
		}

		public void WriteElementString<T>(string name, T value)
		{
			this.WriteElementString(name, XmlWriter.Format(value));
		}

		public void WriteString(string value)
		{
			this.Writer.WriteString(value);
		}

		public void WriteString<T>(T value)
		{
			this.Writer.WriteString(XmlWriter.Format(value));
		}

		/// <summary>
		/// Writes the version of the format on the current element and gives it back. A derived
		/// class and its base may each write one: XmlReader.ReadVersionAttribute reads them back
		/// in the same order.
		/// </summary>
		public int WriteVersionAttribute(int version)
		{
			this.Writer.WriteAttributeString(XmlWriter.GetVersionAttributeName(this.versionIndex++), version.ToString(CultureInfo.InvariantCulture));
			return version;
		}

		/// <summary>
		/// Writes an element named after the object's type, holding what its WriteXml writes.
		/// </summary>
		public void WriteElementSerializable<T>(ref T value) where T : IXmlSerializable
		{
			// A null value has no runtime type, so the declared T names the element. XmlReader
			// later looks the type up by this name. EncodeLocalName escapes characters that type
			// names can hold but XML names can't, such as the backtick and brackets in
			// "System.Collections.Generic.List`1[System.Int32]".
			Type type = (value == null) ? typeof(T) : value.GetType();
			this.WriteElementSerializable<T>(System.Xml.XmlConvert.EncodeLocalName(type.ToString()), ref value);
		}

		public void WriteElementSerializable<T>(string name, ref T value) where T : IXmlSerializable
		{
			this.WriteStartElement(name);
			if (value != null)
			{
				value.WriteXml(this);
			}
			else
			{
				// XmlReader.ReadElementSerializable checks for nil="true" in this namespace, skips
				// the element and yields default(T).
				this.Writer.WriteAttributeString("xsi", "nil", XmlWriter.XmlSchemaInstanceNamespace, "true");
			}

			this.WriteEndElement();
		}

		internal const string XmlSchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";

		internal static string GetVersionAttributeName(int index)
		{
			// Index 0 gives "Version", 1 gives "Version2", and 2 gives "Version3".
			return (index == 0) ? "Version" : "Version" + (index + 1).ToString(CultureInfo.InvariantCulture);
		}

		internal static string Format<T>(T value)
		{
			object boxed = value;
			if (boxed == null)
			{
				return null;
			}

			if (boxed is float)
			{
				// "R" round-trips the value, so parsing the text gives back the same float. The
				// invariant culture keeps '.' as the decimal separator.
				return ((float)boxed).ToString("R", CultureInfo.InvariantCulture);
			}

			if (boxed is double)
			{
				return ((double)boxed).ToString("R", CultureInfo.InvariantCulture);
			}

			IFormattable formattable = boxed as IFormattable;
			// Enums fall through to ToString, which writes their name; XmlReader.Parse reads the
			// name back with Enum.Parse, ignoring case.
			if (formattable != null && !(boxed is Enum))
			{
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			}

			return boxed.ToString();
		}

		private static System.Xml.XmlWriterSettings CreateSettings(bool closeOutput)
		{
			return new System.Xml.XmlWriterSettings
			{
				Indent = true,
				IndentChars = "\t",
				Encoding = new UTF8Encoding(false),
				CloseOutput = closeOutput,
			};
		}
	}
}
