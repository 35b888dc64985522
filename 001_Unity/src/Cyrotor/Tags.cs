namespace Cyrotor
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// A set of tags (StaticStrings), in the order they were added. Written as text, the tags are
	/// separated by commas; ParseTags reads them back (commas, semicolons or white space).
	/// </summary>
	public class Tags : System.Xml.Serialization.IXmlSerializable
	{
		private static readonly char[] Separators = new char[] { ',', ';', ' ', '\t', '\r', '\n' };

		private readonly List<StaticString> tags = new List<StaticString>();

		public Tags()
		{
		}

		public Tags(params StaticString[] tags)
		{
			if (tags != null)
			{
				foreach (StaticString tag in tags)
				{
					this.AddTag(tag);
				}
			}
		}

		public int Length
		{
			get
			{
				return this.tags.Count;
			}
		}

		public bool IsNullOrEmpty
		{
			get
			{
				return this.tags.Count == 0;
			}
		}

		public StaticString this[int index]
		{
			get
			{
				return this.tags[index];
			}
		}

		public static implicit operator Tags(string value)
		{
			if (value == null)
			{
				return null;
			}

			Tags tags = new Tags();
			tags.ParseTags(value);
			return tags;
		}

		public void AddTag(StaticString tag)
		{
			if (!StaticString.IsNullOrEmpty(tag) && !this.tags.Contains(tag))
			{
				this.tags.Add(tag);
			}
		}

		public void AddTag(string tag)
		{
			this.AddTag((StaticString)tag);
		}

		public void AddTag(Tags tags)
		{
			if (tags == null)
			{
				return;
			}

			for (int index = 0; index < tags.tags.Count; index++)
			{
				this.AddTag(tags.tags[index]);
			}
		}

		public bool RemoveTag(StaticString tag)
		{
			return this.tags.Remove(tag);
		}

		public void Clear()
		{
			this.tags.Clear();
		}

		public bool Contains(StaticString tag)
		{
			return this.tags.Contains(tag);
		}

		public bool Contains(string tag)
		{
			return this.Contains((StaticString)tag);
		}

		/// <summary>
		/// Tells whether every one of the given tags is here (true for no tags).
		/// </summary>
		public bool Contains(Tags tags)
		{
			if (tags == null)
			{
				return true;
			}

			for (int index = 0; index < tags.tags.Count; index++)
			{
				if (!this.tags.Contains(tags.tags[index]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Adds the tags of a text (separated by commas, semicolons or white space).
		/// </summary>
		public void ParseTags(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			foreach (string tag in text.Split(Tags.Separators, StringSplitOptions.RemoveEmptyEntries))
			{
				this.AddTag(tag);
			}
		}

		/// <summary>
		/// Adds the tags of a text separated by the given characters only.
		/// </summary>
		public void Parse(string text, params char[] separators)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			foreach (string tag in text.Split(separators, StringSplitOptions.RemoveEmptyEntries))
			{
				if (tag.Trim().Length > 0)
				{
					this.AddTag(tag.Trim());
				}
			}
		}

		public StaticString[] ToArray()
		{
			return this.tags.ToArray();
		}

		public override string ToString()
		{
			return StaticString.Join(",", this.tags);
		}

		/// <summary>
		/// The tags joined by the separator.
		/// </summary>
		public string ToString(string separator)
		{
			return StaticString.Join(separator, this.tags);
		}

		System.Xml.Schema.XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
		{
			return null;
		}

		void System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
		{
			this.tags.Clear();
			this.ParseTags(reader.ReadElementContentAsString());
		}

		void System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteString(this.ToString());
		}
	}
}
