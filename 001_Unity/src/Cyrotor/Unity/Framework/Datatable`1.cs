/*
 * Holds a set of elements keyed by their Name, filled by deserializing an XML document whose root
 * element is "Datatable", read from a file or from a Unity TextAsset. Both loaders choose one of
 * three serializer shapes. With extra types or attribute overrides, the document is read as a
 * SerializableList<T> whose Elements mapping comes from GenerateOverrides; otherwise it is read as
 * a plain List<T>. Every element goes through AddElement. When Databases.HashAlgorithm is set, a
 * digest of the raw source is appended to HashBytes, so several loads into one table leave their
 * digests concatenated in load order.
 */
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
	internal class Datatable<T> : Dictionary<StaticString, T> where T : IDatatableElement
	{
		/// <summary>
		/// Stays null until the first load that computes a digest; each later digest is appended,
		/// so two loads with 20-byte digests leave 40 bytes.
		/// </summary>
		private byte[] hashBytes;

		/// <summary>
		/// The revision is only stored here and then quoted in the duplicate-name warning.
		/// </summary>
		public Datatable(int revision)
		{
			this.hashBytes = null;
			this.Revision = revision;
		}

		public byte[] HashBytes
		{
			get
			{
				return this.hashBytes;
			}
		}

		public int Revision { get; private set; }

		/// <summary>
		/// Returns true on success, and false after logging when any exception is thrown. Elements
		/// added before a failure are not removed from the table.
		/// </summary>
		public bool LoadFromFile(string path, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null)
		{
			FileStream fileStream = null;

			try
			{
				fileStream = new FileStream(path, System.IO.FileMode.Open, FileAccess.Read);
				XmlRootAttribute xmlRoot = new XmlRootAttribute() { ElementName = "Datatable" };

				XmlSerializer xmlSerializer = null;
				// This can return null when no serializer is stored for this overrides/extraTypes
				// combination; each branch below then builds its own serializer.
				xmlSerializer = Datatable.XmlSerialization.GetXmlSerializer<T>(overrides, extraTypes);

				List<T> elements = null;
				// Extra types take priority over overrides. Both branches read a
				// SerializableList<T>, because GenerateOverrides attaches the element mapping to
				// its Elements member.
				if (extraTypes != null)
				{
					XmlAttributeOverrides attributes = this.GenerateOverrides(overrides, extraTypes);
					if (xmlSerializer == null)
					{
						xmlSerializer = new XmlSerializer(typeof(SerializableList<T>), attributes, Array.ConvertAll<XmlExtraType, Type>(extraTypes, extraType => extraType.DataType), xmlRoot, string.Empty);
					}
					SerializableList<T> debugList = (SerializableList<T>)xmlSerializer.Deserialize(fileStream);
					if (debugList == null)
					{
						Diagnostics.LogError("Failed to deserialize {0}!", path);
					}
					elements = debugList.Elements;
				}
				else if (overrides != null)
				{
					XmlAttributeOverrides attributes = this.GenerateOverrides(overrides, extraTypes);
					if (xmlSerializer == null)
					{
						xmlSerializer = new XmlSerializer(typeof(SerializableList<T>), attributes, (Type[])null, xmlRoot, string.Empty);
					}
					SerializableList<T> objectList = (SerializableList<T>)xmlSerializer.Deserialize(fileStream);
					elements = objectList.Elements;
				}
				else
				{
					if (xmlSerializer == null)
					{
						// Without a mapping, each child element of "Datatable" must carry T's own
						// XML type name.
						xmlSerializer = new XmlSerializer(typeof(List<T>), xmlRoot);
					}
					elements = (List<T>)xmlSerializer.Deserialize(fileStream);
				}

				// The serializer is stored back under the same arguments, so a later file load
				// with the same overrides and extra types reuses it instead of building a new one.
				Datatable.XmlSerialization.SetXmlSerializer<T>(overrides, extraTypes, xmlSerializer);

				// Elements are added in document order, so when two elements share a name, the one
				// that appears later wins.
				foreach (T dataElement in elements)
				{
					this.AddElement(dataElement);
				}

				if (Databases.HashAlgorithm != null)
				{
					// Deserialization has already read the stream to its end, so it must be
					// rewound; the digest is taken over the raw file bytes rather than over the
					// parsed data.
					fileStream.Seek(0, SeekOrigin.Begin);
					byte[] fileBytes = Databases.HashAlgorithm.ComputeHash(fileStream);
					this.Hash(fileBytes);
				}

				fileStream.Close();
				return true;
			}
			catch (Exception e)
			{
				Diagnostics.LogError("The database of type '{0}' failed to load the file '{1}'.\nThe following exception was raised: {2}\n{3}", typeof(T).ToString(), path, e.ToString(), e.StackTrace);
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
			}

			return false;
		}

		/// <summary>
		/// Follows the same three branches as LoadFromFile, but builds a new serializer on every
		/// call and stores none. It parses textAsset.text and hashes textAsset.bytes.
		/// </summary>
		public bool LoadFromTextAsset(TextAsset textAsset, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null)
		{
			TextReader textReader = null;
			try
			{
				textReader = new StringReader(textAsset.text);
				XmlRootAttribute xmlRoot = new XmlRootAttribute() { ElementName = "Datatable" };

				List<T> elements = null;
				if (extraTypes != null)
				{
					XmlAttributeOverrides attributes = this.GenerateOverrides(overrides, extraTypes);
					XmlSerializer objectSerializer = new XmlSerializer(typeof(SerializableList<T>), attributes, Array.ConvertAll<XmlExtraType, Type>(extraTypes, extraType => extraType.DataType), xmlRoot, string.Empty);
					SerializableList<T> objectList = (SerializableList<T>)objectSerializer.Deserialize(textReader);
					elements = objectList.Elements;
				}
				else if (overrides != null)
				{
					XmlAttributeOverrides attributes = this.GenerateOverrides(overrides, extraTypes);
					XmlSerializer objectSerializer = new XmlSerializer(typeof(SerializableList<T>), attributes, (Type[])null, xmlRoot, string.Empty);
					SerializableList<T> objectList = (SerializableList<T>)objectSerializer.Deserialize(textReader);
					elements = objectList.Elements;
				}
				else
				{
					XmlSerializer objectSerializer = new XmlSerializer(typeof(List<T>), xmlRoot);
					elements = (List<T>)objectSerializer.Deserialize(textReader);
				}

				foreach (T dataElement in elements)
				{
					this.AddElement(dataElement);
				}

				if (Databases.HashAlgorithm != null)
				{
					byte[] assetBytes = Databases.HashAlgorithm.ComputeHash(textAsset.bytes);
					this.Hash(assetBytes);
				}

				textReader.Close();
				return true;
			}
			catch (Exception e)
			{
				Diagnostics.LogError("The database of type '{0}' failed to load the asset named '{1}'. The following exception was raised: {2}", typeof(T).ToString(), textAsset.name, e.ToString());
			}
			finally
			{
				if (textReader != null)
				{
					textReader.Close();
				}
			}

			return false;
		}

		/// <summary>
		/// An element with a null or empty name is logged and skipped. A repeated name replaces the
		/// stored element and logs a warning, so the last one loaded wins.
		/// </summary>
		private void AddElement(T dataElement)
		{
			if (string.IsNullOrEmpty(dataElement.Name))
			{
				Diagnostics.LogError("The database of type '{0}' failed to add an element because its name was either null or empty.", typeof(T).ToString());
				return;
			}

			if (!this.ContainsKey(dataElement.Name))
			{
				this.Add(dataElement.Name, dataElement);
			}
			else
			{
				this[dataElement.Name] = dataElement;
				Diagnostics.LogWarning("The database of type '{0}' has overriden an element because its key name '{1}' was already registered for the same revision number #{2}.", typeof(T).ToString(), dataElement.Name, this.Revision);
			}
		}

		/// <summary>
		/// Maps the Elements member of SerializableList&lt;T&gt; to one XML element per accepted
		/// type: T first, then each extra type. Each type's element name is its XmlType TypeName if
		/// it has one, else the XmlExtraType Name, else the CLR type name. For example, T marked
		/// [XmlType("Unit")] plus an unmarked extra type Hero with an empty Name yields the
		/// elements "Unit" and "Hero".
		/// </summary>
		private XmlAttributeOverrides GenerateOverrides(XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes)
		{
			XmlAttributeOverrides attributes = new XmlAttributeOverrides();
			XmlAttributes listAttributes = new XmlAttributes();

			string typeName = string.Empty;
			Type dataType = typeof(T);
			XmlTypeAttribute xmlTypeAttribute = Attribute.GetCustomAttribute(dataType, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
			if (xmlTypeAttribute != null)
			{
				typeName = xmlTypeAttribute.TypeName;
			}
			else
			{
				typeName = dataType.Name;
			}
			listAttributes.XmlElements.Add(new XmlElementAttribute(typeName, dataType));
			if (extraTypes != null)
			{
				for (int i = 0; i < extraTypes.Length; i++)
				{
					dataType = extraTypes[i].DataType;
					xmlTypeAttribute = Attribute.GetCustomAttribute(dataType, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
					if (xmlTypeAttribute != null)
					{
						typeName = xmlTypeAttribute.TypeName;
					}
					else if (!string.IsNullOrEmpty(extraTypes[i].Name))
					{
						typeName = extraTypes[i].Name;
					}
					else
					{
						typeName = dataType.Name;
					}
					listAttributes.XmlElements.Add(new XmlElementAttribute(typeName, dataType));
				}
			}
			attributes.Add(typeof(SerializableList<T>), "Elements", listAttributes);

			// Overrides with a null DataType or an empty Name are skipped, and only those that
			// carry ExtraTypes add anything.
			if (overrides != null)
			{
				foreach (XmlAttributeOverride overrideAttribute in overrides)
				{
					if (overrideAttribute.DataType == null)
					{
						continue;
					}
					if (string.IsNullOrEmpty(overrideAttribute.Name))
					{
						continue;
					}

					if (overrideAttribute.ExtraTypes != null)
					{
						listAttributes = new XmlAttributes();
						// The XmlElement attributes already declared on the first member with that
						// name are copied first, so the member's existing mappings survive next to
						// the added types.
						MemberInfo[] members = overrideAttribute.DataType.GetMember(overrideAttribute.Name);
						if (members != null)
						{
							object[] elementAttributes = members[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
							if (elementAttributes != null)
							{
								for (int i = 0; i < elementAttributes.Length; i++)
								{
									listAttributes.XmlElements.Add((XmlElementAttribute)elementAttributes[i]);
								}
							}
						}
						// Extra types here get their element names by the same order of choice as
						// in the list mapping above.
						for (int i = 0; i < overrideAttribute.ExtraTypes.Length; i++)
						{
							dataType = overrideAttribute.ExtraTypes[i].DataType;
							xmlTypeAttribute = Attribute.GetCustomAttribute(dataType, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
							if (xmlTypeAttribute != null)
							{
								typeName = xmlTypeAttribute.TypeName;
							}
							else if (!string.IsNullOrEmpty(overrideAttribute.ExtraTypes[i].Name))
							{
								typeName = overrideAttribute.ExtraTypes[i].Name;
							}
							else
							{
								typeName = dataType.Name;
							}
							listAttributes.XmlElements.Add(new XmlElementAttribute(typeName, dataType));
						}
						dataType = overrideAttribute.DataType;
						typeName = overrideAttribute.Name;
						if (string.IsNullOrEmpty(typeName))
						{
							xmlTypeAttribute = Attribute.GetCustomAttribute(dataType, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
							if (xmlTypeAttribute != null)
							{
								typeName = xmlTypeAttribute.TypeName;
							}
							else
							{
								typeName = dataType.Name;
							}
						}
						// Here typeName holds the member name taken from the override, so this
						// call replaces the XML attributes of that member on DataType.
						attributes.Add(dataType, typeName, listAttributes);
						if (members != null)
						{
							object[] elementAttributes = members[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
							if (elementAttributes != null)
							{
								for (int i = 0; i < elementAttributes.Length; i++)
								{
									// An element mapping without a type names the member's own type: nothing
									// more to register.
									dataType = ((XmlElementAttribute)elementAttributes[i]).Type;
									if (dataType != null)
									{
										// The same attribute set is also registered for the member
										// of that name on every type that one of its XmlElement
										// attributes names.
										attributes.Add(dataType, typeName, listAttributes);
									}
								}
							}
						}
					}
				}
			}

			return attributes;
		}

		/// <summary>
		/// A null digest is ignored. The first digest is kept as it is, and later ones are
		/// appended: a 16-byte digest followed by another 16-byte digest gives 32 bytes, with the
		/// second starting at offset 16.
		/// </summary>
		private void Hash(byte[] hashBytes)
		{
			if (hashBytes == null)
			{
				return;
			}

			if (this.hashBytes == null)
			{
				this.hashBytes = hashBytes;
				return;
			}

			// The old length is captured before the resize because it becomes the offset where the
			// new bytes are copied.
			int previousLength = this.HashBytes.Length;
			Array.Resize<byte>(ref this.hashBytes, HashBytes.Length + hashBytes.Length);
			Array.Copy(hashBytes, 0, this.hashBytes, previousLength, hashBytes.Length);
		}
	}
}
