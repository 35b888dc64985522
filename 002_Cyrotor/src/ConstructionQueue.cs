/*
 * Keeps an ordered list of pending Construction items with queue-style access: Enqueue appends at
 * the end, Dequeue and Peek use index 0, and Move reorders. Enqueue, Dequeue, both Remove
 * overloads and Move raise CollectionChanged with Add, Remove or Refresh and the affected item,
 * after the list has changed. Identity checks compare GUIDs, while element lookups compare the
 * ConstructibleElement Name, so two constructions of the same element both match. ReadXml pushes
 * items through Enqueue. Dispose disposes each pending construction and then empties the list
 * without raising events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
public class ConstructionQueue : IXmlSerializable
{
	/// <summary>
	/// Backing delegate for CollectionChanged; it is null while nobody is subscribed, which
	/// OnCollectionChanged checks before invoking it.
	/// </summary>
	private CollectionChangeEventHandler collectionChanged;

	private readonly List<Construction> pendingConstructions = new List<Construction>();

	/// <summary>
	/// Explicit accessors add and remove handlers on the backing field with Delegate.Combine and
	/// Delegate.Remove.
	/// </summary>
	public event CollectionChangeEventHandler CollectionChanged
	{
		add
		{
			this.collectionChanged = (CollectionChangeEventHandler)Delegate.Combine(this.collectionChanged, value);
		}
		remove
		{
			this.collectionChanged = (CollectionChangeEventHandler)Delegate.Remove(this.collectionChanged, value);
		}
	}

	public int Length
	{
		get
		{
			Diagnostics.Assert(this.pendingConstructions != null);
			return this.pendingConstructions.Count;
		}
	}

	public ReadOnlyCollection<Construction> PendingConstructions
	{
		get
		{
			Diagnostics.Assert(this.pendingConstructions != null);
			// AsReadOnly wraps the live list, so callers see later changes but cannot modify the
			// queue through it.
			return this.pendingConstructions.AsReadOnly();
		}
	}

	public bool Contains(Construction construction)
	{
		if (construction == null)
		{
			throw new ArgumentNullException("construction", "The construction must be a valid non null argument.");
		}
		Diagnostics.Assert(this.pendingConstructions != null);
		// Matches by GUID, not by reference, so a different instance carrying the same GUID counts
		// as contained.
		return this.pendingConstructions.Exists((Construction pendingConstruction) => pendingConstruction.GUID == construction.GUID);
	}

	public bool Exists(Predicate<Construction> predicate)
	{
		if (predicate == null)
		{
			throw new ArgumentNullException("predicate", "The predicate must be a valid non null argument.");
		}
		return this.pendingConstructions.Exists(predicate);
	}

	public bool Contains(ConstructibleElement constructibleElement)
	{
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement", "The constructible element must be a valid non null argument.");
		}
		// Matches on the element Name only, so one or more pending constructions of that element
		// make this true.
		return this.pendingConstructions.Any((Construction construction) => construction.ConstructibleElement.Name == constructibleElement.Name);
	}

	public bool Contains(Func<Construction, bool> predicate)
	{
		if (predicate == null)
		{
			throw new ArgumentNullException("predicate");
		}
		return this.pendingConstructions.Any(predicate);
	}

	public int Count(ConstructibleElement constructibleElement)
	{
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement", "The constructible element must be a valid non null argument.");
		}
		return this.pendingConstructions.Count((Construction construction) => construction.ConstructibleElement.Name == constructibleElement.Name);
	}

	/// <summary>
	/// An empty queue returns null instead of throwing; the Remove event fires only after the item
	/// is out of the list.
	/// </summary>
	public Construction Dequeue()
	{
		Diagnostics.Assert(this.pendingConstructions != null);
		if (this.pendingConstructions.Count == 0)
		{
			return null;
		}
		Construction construction = this.pendingConstructions[0];
		this.pendingConstructions.RemoveAt(0);
		this.OnCollectionChanged(CollectionChangeAction.Remove, construction);
		return construction;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void Enqueue(Construction construction)
	{
		if (construction == null)
		{
			throw new ArgumentNullException("construction", "The construction must be a valid non null argument.");
		}
		Diagnostics.Assert(this.pendingConstructions != null);
		this.pendingConstructions.Add(construction);
		this.OnCollectionChanged(CollectionChangeAction.Add, construction);
	}

	public Construction Get(ConstructibleElement constructibleElement)
	{
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement");
		}
		Diagnostics.Assert(this.pendingConstructions != null);
		// Returns the first pending construction whose element Name matches, or null when none
		// does.
		return this.pendingConstructions.FirstOrDefault((Construction pendingConstruction) => pendingConstruction.ConstructibleElement.Name == constructibleElement.Name);
	}

	public Construction Get(Predicate<Construction> predicate)
	{
		if (predicate == null)
		{
			throw new ArgumentNullException("predicate");
		}
		return this.pendingConstructions.Find(predicate);
	}

	public void Move(Construction construction, int destinationIndex)
	{
		// A null construction and one whose GUID is GameEntityGUID.Zero are both rejected with
		// ArgumentNullException.
		if (construction == null || construction.GUID == GameEntityGUID.Zero)
		{
			throw new ArgumentNullException("construction");
		}
		Diagnostics.Assert(this.pendingConstructions != null);
		// destinationIndex must lie in 0 to Count - 1; for a queue of three items the valid range
		// is 0 to 2.
		if (destinationIndex < 0 || destinationIndex >= this.pendingConstructions.Count)
		{
			throw new ArgumentOutOfRangeException("destinationIndex", "to index must be a valid index.");
		}
		int currentIndex = this.pendingConstructions.FindIndex((Construction pendingConstruction) => pendingConstruction.GUID == construction.GUID);
		if (currentIndex == destinationIndex)
		{
			Diagnostics.Log("The construction {0} is already at the index {1}.", new object[]
			{
				construction.GUID,
				destinationIndex
			});
			return;
		}
		// Removing first and then inserting puts the item at destinationIndex in the final list:
		// moving A from 0 to 2 in [A, B, C] gives [B, C] and then [B, C, A].
		this.pendingConstructions.RemoveAt(currentIndex);
		this.pendingConstructions.Insert(destinationIndex, construction);
		// A reorder is reported as a single Refresh rather than as a Remove and Add pair.
		this.OnCollectionChanged(CollectionChangeAction.Refresh, construction);
	}

	public Construction Peek()
	{
		Diagnostics.Assert(this.pendingConstructions != null);
		if (this.pendingConstructions.Count == 0)
		{
			return null;
		}
		return this.pendingConstructions[0];
	}

	public Construction PeekAt(int index)
	{
		Diagnostics.Assert(this.pendingConstructions != null);
		// Unlike Peek, an index outside 0 to Count - 1 throws IndexOutOfRangeException instead of
		// returning null.
		if (index < 0 || index >= this.pendingConstructions.Count)
		{
			throw new IndexOutOfRangeException("Pending construction index is out of range.");
		}
		return this.pendingConstructions[index];
	}

	public virtual void ReadXml(XmlReader reader)
	{
		// The Count attribute written by WriteXml decides how many child elements are read; null
		// items are skipped, so the queue can end up shorter than Count. Items go through Enqueue,
		// so existing entries are kept and each read item raises an Add event.
		int constructionCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement();
		for (int i = 0; i < constructionCount; i++)
		{
			Construction construction = reader.ReadElementSerializable<Construction>();
			if (construction != null)
			{
				this.Enqueue(construction);
			}
		}
		reader.ReadEndElement();
	}

	public void Remove(Construction construction)
	{
		if (construction == null)
		{
			throw new ArgumentNullException("construction");
		}
		Diagnostics.Assert(this.pendingConstructions != null);
		for (int i = 0; i < this.pendingConstructions.Count; i++)
		{
			Diagnostics.Assert(this.pendingConstructions[i] != null);
			// Only the first construction with a matching GUID is removed; when none matches
			// nothing changes and no event fires.
			if (this.pendingConstructions[i].GUID == construction.GUID)
			{
				this.pendingConstructions.RemoveAt(i);
				this.OnCollectionChanged(CollectionChangeAction.Remove, construction);
				break;
			}
		}
	}

	public void Remove(ConstructibleElement constructibleElement)
	{
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement");
		}
		Diagnostics.Assert(this.pendingConstructions != null);
		for (int i = 0; i < this.pendingConstructions.Count; i++)
		{
			Construction construction = this.pendingConstructions[i];
			Diagnostics.Assert(construction != null);
			// Removes only the first match by element Name, leaving later constructions of the
			// same element queued.
			if (construction.ConstructibleElement.Name == constructibleElement.Name)
			{
				this.pendingConstructions.RemoveAt(i);
				this.OnCollectionChanged(CollectionChangeAction.Remove, construction);
				break;
			}
		}
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		// Count is written before the elements so ReadXml knows how many to read back.
		writer.WriteAttributeString<int>("Count", this.pendingConstructions.Count);
		for (int i = 0; i < this.pendingConstructions.Count; i++)
		{
			IXmlSerializable xmlSerializable = this.pendingConstructions[i];
			writer.WriteElementSerializable<IXmlSerializable>(ref xmlSerializable);
		}
	}

	~ConstructionQueue()
	{
		// The finalizer passes false, so the pending constructions are not disposed there; the
		// list is only cleared.
		this.Dispose(false);
	}

	protected virtual void Dispose(bool disposing)
	{
		// With disposing true, each pending construction is disposed before the list is cleared.
		if (disposing)
		{
			for (int i = 0; i < this.pendingConstructions.Count; i++)
			{
				this.pendingConstructions[i].Dispose();
			}
		}
		this.pendingConstructions.Clear();
	}

	private void OnCollectionChanged(CollectionChangeAction action, object element)
	{
		if (this.collectionChanged != null)
		{
			this.collectionChanged(this, new CollectionChangeEventArgs(action, element));
		}
	}
}
