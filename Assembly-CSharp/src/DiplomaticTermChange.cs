/*
 * Represents one change to a collection of diplomatic terms (add, refresh or remove) and reads or
 * writes it as binary. The static factories fill in the fields: Add stores index -1, and Remove
 * stores no term. Pack writes four things in order: the action byte, the index, the term's full
 * type name (empty when there is no term), and then the term's own packed data. Unpack reads them
 * back in the same order and rebuilds the term from its type name before letting the term unpack
 * itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

public class DiplomaticTermChange
{
	public int Index;
	public DiplomaticTerm Term;
	public CollectionChangeAction Action;
	public DiplomaticTermChange()
	{
	}

	public DiplomaticTermChange(CollectionChangeAction action, DiplomaticTerm term, int index)
	{
		switch (action) {
		case CollectionChangeAction.Add:
			break;
		case CollectionChangeAction.Refresh:
			break;
		case CollectionChangeAction.Remove:
			break;
		default:
			break;
		}
		this.Action = action;
		this.Term = term;
		this.Index = index;
	}

	public static DiplomaticTermChange Add(DiplomaticTerm term)
	{
		// Add stores -1 as its index, and Pack still writes that value.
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
		writer.Write((byte)this.Action);
		// The index is written in network byte order, and Unpack reverses it with
		// NetworkToHostOrder; on a little-endian host, index 1 is written as bytes 00 00 00 01.
		writer.Write(IPAddress.HostToNetworkOrder(this.Index));
		// An empty type name marks "no term", which Unpack detects with IsNullOrEmpty and then
		// skips reading term data.
		string typeName = (this.Term != null) ? this.Term.GetType().FullName : string.Empty;
		writer.Write(typeName);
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
		// Term is cleared first so that a change without a term never keeps a term from an earlier
		// Unpack.
		this.Term = null;
		string termTypeName = reader.ReadString();
		if (!string.IsNullOrEmpty(termTypeName))
		{
			// The name is resolved with Type.GetType from the FullName only, with no assembly name
			// attached.
			Type type = Type.GetType(termTypeName);
			if (type == null)
			{
				throw new Exception("Can't get diplomatic term type " + termTypeName);
			}
			// Types that do not derive from DiplomaticTerm, and abstract types, are rejected
			// before any instance is created.
			if (!typeof(DiplomaticTerm).IsAssignableFrom(type) || type.IsAbstract)
			{
				throw new Exception("Can't create instance of type " + termTypeName);
			}
			// GetUninitializedObject runs no constructor, so every field keeps its default value
			// until Term.Unpack fills it from the stream.
			this.Term = (FormatterServices.GetUninitializedObject(type) as DiplomaticTerm);
			if (this.Term == null)
			{
				throw new Exception("Can't create instance of type " + termTypeName);
			}
			this.Term.Unpack(reader);
		}
	}

	public override string ToString()
	{
		switch (this.Action)
		{
		case CollectionChangeAction.Add:
			return string.Format("Add {0}", this.Term);
		case CollectionChangeAction.Refresh:
			return string.Format("Refresh {0} - {1}", this.Index, this.Term);
		case CollectionChangeAction.Remove:
			return string.Format("Remove {0}", this.Index);
		default:
			return string.Empty;
		}
	}
}
