namespace Cyrotor
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// An interned name. Every StaticString holds the one interned copy of its text, so two
	/// StaticStrings of equal text compare equal by reference of that text, and the conversion
	/// from string gives back one shared instance per text. Usable as a dictionary key.
	/// </summary>
	[Serializable]
	public sealed class StaticString : IEquatable<StaticString>, IComparable<StaticString>, IComparable
	{
		public static readonly StaticString Empty;

		private static readonly Dictionary<string, StaticString> instances = new Dictionary<string, StaticString>(StringComparer.Ordinal);

		private static int nextHandle;

		private readonly string value;

		private readonly int handle;

		static StaticString()
		{
			StaticString.Empty = StaticString.Intern(string.Empty);
		}

		/// <summary>
		/// The empty text, for the XmlSerializer, which needs a constructor without parameters to
		/// accept a StaticString member.
		/// </summary>
		private StaticString()
			: this(string.Empty)
		{
		}

		public StaticString(string value)
		{
			this.value = string.Intern(value ?? string.Empty);
			lock (StaticString.instances)
			{
				StaticString instance;
				if (StaticString.instances.TryGetValue(this.value, out instance))
				{
					this.handle = instance.handle;
				}
				else
				{
					this.handle = StaticString.nextHandle++;
					StaticString.instances.Add(this.value, this);
				}
			}
		}

		/// <summary>
		/// Where the serializer of a collection of names puts each name.
		/// </summary>
		public enum XmlSerializationLocation
		{
			Attribute,
			Leaf,
		}

		/// <summary>
		/// The number of the text, the same for every StaticString of that text: 0 for the empty
		/// text, then 1, 2... in the order the texts were first made.
		/// </summary>
		public int Handle
		{
			get
			{
				return this.handle;
			}
		}

		public int Length
		{
			get
			{
				return this.value.Length;
			}
		}

		/// <summary>
		/// Tells whether a StaticString of this text has been made already.
		/// </summary>
		public static bool Exists(string value)
		{
			if (value == null)
			{
				return false;
			}

			lock (StaticString.instances)
			{
				return StaticString.instances.ContainsKey(value);
			}
		}

		public static bool IsNullOrEmpty(StaticString value)
		{
			return object.ReferenceEquals(value, null) || value.value.Length == 0;
		}

		public static string Join(string separator, IEnumerable<StaticString> values)
		{
			if (values == null)
			{
				return string.Empty;
			}

			StringBuilder builder = new StringBuilder();
			bool first = true;
			foreach (StaticString item in values)
			{
				if (!first)
				{
					builder.Append(separator);
				}

				builder.Append((string)item);
				first = false;
			}

			return builder.ToString();
		}

		public static implicit operator string(StaticString value)
		{
			return object.ReferenceEquals(value, null) ? null : value.value;
		}

		public static implicit operator StaticString(string value)
		{
			return (value == null) ? null : StaticString.Intern(value);
		}

		public static bool operator ==(StaticString left, StaticString right)
		{
			if (object.ReferenceEquals(left, right))
			{
				return true;
			}

			if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
			{
				return false;
			}

			return object.ReferenceEquals(left.value, right.value);
		}

		public static bool operator !=(StaticString left, StaticString right)
		{
			return !(left == right);
		}

		public int CompareTo(StaticString other)
		{
			if (object.ReferenceEquals(other, null))
			{
				return 1;
			}

			return string.CompareOrdinal(this.value, other.value);
		}

		public int CompareTo(object obj)
		{
			return this.CompareTo(obj as StaticString);
		}

		public bool Equals(StaticString other)
		{
			return !object.ReferenceEquals(other, null) && object.ReferenceEquals(this.value, other.value);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as StaticString);
		}

		public override int GetHashCode()
		{
			return this.handle;
		}

		public override string ToString()
		{
			return this.value;
		}

		private static StaticString Intern(string value)
		{
			lock (StaticString.instances)
			{
				StaticString instance;
				if (!StaticString.instances.TryGetValue(value, out instance))
				{
					instance = new StaticString(value);
				}

				return instance;
			}
		}
	}
}
