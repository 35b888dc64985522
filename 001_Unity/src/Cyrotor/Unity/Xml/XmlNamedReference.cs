namespace Cyrotor.Unity.Xml
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// A reference, by name, to an element of a database: &lt;UnitRankReference Name="UnitRankSoldier"/&gt;.
	/// </summary>
	public class XmlNamedReference
	{
		public XmlNamedReference()
		{
		}

		public XmlNamedReference(StaticString name)
		{
			this.Name = name;
		}

		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return object.ReferenceEquals(this.Name, null) ? null : this.Name.ToString();
			}

			set
			{
				this.Name = value;
			}
		}

		public static implicit operator StaticString(XmlNamedReference reference)
		{
			return object.ReferenceEquals(reference, null) ? null : reference.Name;
		}

		public static implicit operator string(XmlNamedReference reference)
		{
			return object.ReferenceEquals(reference, null) || object.ReferenceEquals(reference.Name, null) ? null : reference.Name.ToString();
		}

		/// <summary>
		/// Gets the element the reference names from its database, once: the instance found is kept in
		/// <paramref name="instance"/> and returned by later calls.
		/// </summary>
		public static T GetInstanceFromXmlReference<T>(XmlNamedReference reference, ref T instance) where T : class, IDatatableElement
		{
			if (instance == null && reference != null && !StaticString.IsNullOrEmpty(reference.Name))
			{
				IDatabase<T> database = Databases.GetDatabase<T>(false);
				if (database != null)
				{
					database.TryGetValue(reference.Name, out instance);
				}
			}

			return instance;
		}

		/// <summary>
		/// Gets the elements the references name from their database, once: the instances found are kept
		/// in <paramref name="instances"/> and returned by later calls. Names that are not found are left out.
		/// </summary>
		public static T[] GetInstancesFromXmlReferences<T>(XmlNamedReference[] references, ref T[] instances) where T : class, IDatatableElement
		{
			if (instances == null && references != null)
			{
				IDatabase<T> database = Databases.GetDatabase<T>(false);
				System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>(references.Length);
				for (int index = 0; index < references.Length; index++)
				{
					T instance;
					if (database != null && references[index] != null && database.TryGetValue(references[index].Name, out instance))
					{
						list.Add(instance);
					}
				}

				instances = list.ToArray();
			}

			return instances;
		}

		/// <summary>
		/// The same, for elements kept in the database of a base type (<typeparamref name="TDatabase"/>):
		/// the elements found there that are not of type <typeparamref name="T"/> are left out too.
		/// </summary>
		public static T[] GetInstancesFromXmlReferences<T, TDatabase>(XmlNamedReference[] references, ref T[] instances) where T : class, TDatabase where TDatabase : class, IDatatableElement
		{
			if (instances == null && references != null)
			{
				IDatabase<TDatabase> database = Databases.GetDatabase<TDatabase>(false);
				System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>(references.Length);
				for (int index = 0; index < references.Length; index++)
				{
					TDatabase instance;
					if (database != null && references[index] != null && database.TryGetValue(references[index].Name, out instance) && instance is T)
					{
						list.Add((T)instance);
					}
				}

				instances = list.ToArray();
			}

			return instances;
		}

		public override string ToString()
		{
			return object.ReferenceEquals(this.Name, null) ? string.Empty : this.Name.ToString();
		}
	}
}
