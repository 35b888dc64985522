/*
 * Only GetCurrentDatatable adds to the datatable list, so Add and both LoadFile overloads write
 * through one path into the current revision, while lookups, enumeration, GetValues and
 * ComputeHash all read the same list.
 */
namespace Cyrotor.Unity.Framework
{
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using Cyrotor.Xml.Serialization;
	using UnityEngine;

	/// <summary>
	/// A database of one element type, made of one datatable per revision of <see cref="Databases"/>:
	/// what is loaded or added goes into the datatable of the current revision, a lookup searches the
	/// newest datatable first, and a rollback drops the datatables of the later revisions.
	/// </summary>
	public class Database<T> : IDatabase<T>, IDatabaseControl where T : IDatatableElement
	{
		/// <summary>
		/// Kept in creation order: the last entry receives writes, and reads walk from the end so
		/// that a later revision's element wins.
		/// </summary>
		private readonly List<Datatable<T>> datatables = new List<Datatable<T>>();

		public Database()
		{
		}

		/// <summary>
		/// The overrides given to the last file loaded, so that a serializer built elsewhere reads the
		/// same elements.
		/// </summary>
		public XmlAttributeOverride[] Overrides { get; private set; }

		public XmlExtraType[] ExtraTypes { get; private set; }

		public void Add(T element)
		{
			// An element without a name cannot be keyed, so it is logged and dropped.
			if (element == null || StaticString.IsNullOrEmpty(element.Name))
			{
				Diagnostics.LogError("The database of type '{0}' failed to add an element because it or its name was either null or empty.", typeof(T).ToString());
				return;
			}

			// This replaces a same-named element of this revision; one from an earlier revision
			// stays in its own datatable.
			this.GetCurrentDatatable()[element.Name] = element;
		}

		public void Clear()
		{
			this.datatables.Clear();
		}

		public byte[] ComputeHash()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// Hash bytes are concatenated oldest datatable first, skipping datatables that
				// have none.
				foreach (Datatable<T> datatable in this.datatables)
				{
					if (datatable.HashBytes != null)
					{
						stream.Write(datatable.HashBytes, 0, datatable.HashBytes.Length);
					}
				}

				if (Databases.HashAlgorithm == null)
				{
					return stream.ToArray();
				}

				// Writing left the position at the end, so the stream is rewound before hashing.
				stream.Seek(0, SeekOrigin.Begin);
				return Databases.HashAlgorithm.ComputeHash(stream);
			}
		}

		public bool ContainsKey(StaticString name)
		{
			T element;
			return this.TryGetValue(name, out element);
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Names already yielded from a newer datatable are skipped. E.g. revision 0 holds A
			// and B and revision 1 holds A: enumeration yields revision 1's A, then B.
			HashSet<StaticString> names = new HashSet<StaticString>();
			for (int index = this.datatables.Count - 1; index >= 0; index--)
			{
				foreach (KeyValuePair<StaticString, T> pair in this.datatables[index])
				{
					if (names.Add(pair.Key))
					{
						yield return pair.Value;
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public T GetValue(StaticString name)
		{
			T element;
			this.TryGetValue(name, out element);
			// When no element is found, TryGetValue has set this to default(T).
			return element;
		}

		public T[] GetValues()
		{
			// Built from the enumerator, so it holds one element per name, with the same
			// precedence as lookups.
			return new List<T>(this).ToArray();
		}

		public bool LoadFile(string path, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null)
		{
			// These are recorded even when the load fails.
			this.Overrides = overrides;
			this.ExtraTypes = extraTypes;
			return this.GetCurrentDatatable().LoadFromFile(path, overrides, extraTypes);
		}

		public bool LoadFile(TextAsset textAsset, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null)
		{
			this.Overrides = overrides;
			this.ExtraTypes = extraTypes;
			return this.GetCurrentDatatable().LoadFromTextAsset(textAsset, overrides, extraTypes);
		}

		public void RollbackTo(int revision)
		{
			// A later write at a dropped revision gets a new, empty datatable.
			this.datatables.RemoveAll(datatable => datatable.Revision > revision);
		}

		public bool TryGetValue(StaticString name, out T element)
		{
			if (!StaticString.IsNullOrEmpty(name))
			{
				for (int index = this.datatables.Count - 1; index >= 0; index--)
				{
					if (this.datatables[index].TryGetValue(name, out element))
					{
						return true;
					}
				}
			}

			element = default(T);
			return false;
		}

		private Datatable<T> GetCurrentDatatable()
		{
			int revision = Databases.CurrentRevision;
			// A datatable is added only when the revision changes; e.g. writes at revisions 0 and
			// then 2 give two datatables, not three.
			if (this.datatables.Count == 0 || this.datatables[this.datatables.Count - 1].Revision != revision)
			{
				this.datatables.Add(new Datatable<T>(revision));
			}

			return this.datatables[this.datatables.Count - 1];
		}
	}
}
