/*
 * Describes one edit to a contract's term list (add, remove or refresh) and carries it in binary
 * form. The factory methods produce the pairings the constructor asserts: Add has a term and index
 * -1, Remove has only an index, and Refresh has both. Unpack rebuilds the term from its runtime
 * type name, so the term's concrete class decides which Pack and Unpack pair runs.
 */
using Cyrotor.Xml.Serialization;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Net;
using System.IO;

public class DiplomaticTermChange
{
	public CollectionChangeAction Action;

	public int Index;

	public DiplomaticTerm Term;

	public DiplomaticTermChange()
	{
	}

	public DiplomaticTermChange(CollectionChangeAction action, DiplomaticTerm term, int index)
	{
		CollectionChangeAction collectionChangeAction = action;
		switch (collectionChangeAction)
		{
			case CollectionChangeAction.Add:
			{
				Cyrotor.Diagnostics.Assert(term != null);
				Cyrotor.Diagnostics.Assert(index < 0);
				break;
			}
			case CollectionChangeAction.Remove:
			{
				Cyrotor.Diagnostics.Assert(term == null);
				Cyrotor.Diagnostics.Assert(index >= 0);
				break;
			}
			case CollectionChangeAction.Refresh:
			{
				Cyrotor.Diagnostics.Assert(term != null);
				Cyrotor.Diagnostics.Assert(index >= 0);
				break;
			}
		}
		this.Action = action;
		this.Term = term;
		this.Index = index;
	}

	public static DiplomaticTermChange Add(DiplomaticTerm term)
	{
		return new DiplomaticTermChange(CollectionChangeAction.Add, term, -1);
	}

	public static DiplomaticTermChange Refresh(DiplomaticTerm term, int index)
	{
		return new DiplomaticTermChange(CollectionChangeAction.Refresh, term, index);
	}

	public static DiplomaticTermChange Remove(int index)
	{
		return new DiplomaticTermChange(CollectionChangeAction.Remove, null, index);
	}

	public virtual void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		// Layout: the action as one byte, the index through HostToNetworkOrder, then the term's
		// full type name, or an empty string when there is no term. The term's own packed data
		// follows last.
		writer.Write((byte)this.Action);
		writer.Write(IPAddress.HostToNetworkOrder(this.Index));
		string empty = (this.Term == null ? string.Empty : this.Term.GetType().FullName);
		writer.Write(empty);
		if (this.Term != null)
		{
			this.Term.Pack(writer);
		}
	}

	public virtual void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.Action = (CollectionChangeAction)reader.ReadByte();
		this.Index = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		this.Term = null;
		string termTypeName = reader.ReadString();
		if (!string.IsNullOrEmpty(termTypeName))
		{
			// Type.GetType with a full name that is not assembly-qualified resolves only types in
			// the calling assembly or the core library. An unresolved name throws.
			Type type = Type.GetType(termTypeName);
			if (type == null)
			{
				throw new Exception(string.Concat("Can't get diplomatic term type ", termTypeName));
			}
			// The object is created without running any constructor or field initializer, so the
			// term's Unpack must fill every member it relies on.
			this.Term = FormatterServices.GetUninitializedObject(type) as DiplomaticTerm;
			if (this.Term == null)
			{
				throw new Exception(string.Concat("Can't create instance of type ", termTypeName));
			}
			this.Term.Unpack(reader);
		}
	}

	public override string ToString()
	{
		switch (this.Action)
		{
			case CollectionChangeAction.Add:
			{
				Cyrotor.Diagnostics.Assert(this.Term != null);
				return string.Format("Add {0}", this.Term);
			}
			case CollectionChangeAction.Remove:
			{
				return string.Format("Remove {0}", this.Index);
			}
			case CollectionChangeAction.Refresh:
			{
				Cyrotor.Diagnostics.Assert(this.Term != null);
				return string.Format("Refresh {0} - {1}", this.Index, this.Term);
			}
			default:
			{
				return string.Empty;
			}
		}
	}
}
