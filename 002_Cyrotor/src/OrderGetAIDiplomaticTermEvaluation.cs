/*
 * Carries a request to evaluate a list of diplomatic terms between two empires, and the float
 * evaluations that come back with it. The empires are identified by index. The constructor rejects
 * null empires and stores only their indices and the term array, which may be null. Pack and
 * Unpack must stay mirror images: two empire indices, a term count, then for each term its runtime
 * type's full name followed by its own packed data, then an evaluation count and the floats.
 * Unpack rebuilds each term from that type name before the term reads its own fields, and
 * ReadCount bounds both counts.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderGetAIDiplomaticTermEvaluation : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Returned by Path, so every instance shares this one value.
	/// </summary>
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderGetAIDiplomaticTermEvaluation";

	[Flow(Control.Client)]
	public int ReferenceEmpireIndex
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public int TargetedEmpireIndex
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public DiplomaticTerm[] DiplomaticTerms
	{
		get;
		private set;
	}

	[Flow(Control.Server)]
	public float[] DiplomaticTermEvaluations
	{
		get;
		set;
	}

	public OrderGetAIDiplomaticTermEvaluation(MajorEmpire referenceEmpire, MajorEmpire targetedEmpire, DiplomaticTerm[] diplomaticTerms)
	{
		if (referenceEmpire == null)
		{
			throw new ArgumentNullException("referenceEmpire");
		}
		if (targetedEmpire == null)
		{
			throw new ArgumentNullException("targetedEmpire");
		}
		// The array reference is stored as passed, not copied, so later edits by the caller show
		// up here. Null is allowed and packs as zero terms.
		this.DiplomaticTerms = diplomaticTerms;
		this.ReferenceEmpireIndex = referenceEmpire.Index;
		this.TargetedEmpireIndex = targetedEmpire.Index;
	}

	public override StaticString Path => OrderGetAIDiplomaticTermEvaluation.AuthenticationPath;

	public override void Pack(BinaryWriter writer)
	{
		// The base fields are written first, so the base Unpack reads them back before this
		// order's fields.
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.ReferenceEmpireIndex);
		writer.Write(this.TargetedEmpireIndex);
		// A null array is written as count 0, so Unpack always produces a non-null array, possibly
		// empty.
		int termCount = (this.DiplomaticTerms != null) ? this.DiplomaticTerms.Length : 0;
		writer.Write(termCount);
		if (this.DiplomaticTerms != null)
		{
			for (int i = 0; i < this.DiplomaticTerms.Length; i++)
			{
				DiplomaticTerm diplomaticTerm = this.DiplomaticTerms[i];
				// A null entry is written as an empty type name with no body. Unpack sees the
				// empty name and stores null in that slot, which keeps term positions aligned.
				string termTypeName = (diplomaticTerm != null) ? diplomaticTerm.GetType().FullName : string.Empty;
				writer.Write(termTypeName);
				if (diplomaticTerm != null)
				{
					diplomaticTerm.Pack(writer);
				}
			}
		}
		// Evaluations are written independently of the terms, so the two counts may differ;
		// ToString pairs them by index.
		int evaluationCount = (this.DiplomaticTermEvaluations != null) ? this.DiplomaticTermEvaluations.Length : 0;
		writer.Write(evaluationCount);
		if (this.DiplomaticTermEvaluations != null)
		{
			for (int j = 0; j < this.DiplomaticTermEvaluations.Length; j++)
			{
				writer.Write(this.DiplomaticTermEvaluations[j]);
			}
		}
	}

	public override string ToString()
	{
		string termsDescription = string.Empty;
		if (this.DiplomaticTerms != null)
		{
			for (int i = 0; i < this.DiplomaticTerms.Length; i++)
			{
				DiplomaticTerm diplomaticTerm = this.DiplomaticTerms[i];
				termsDescription = termsDescription + " -" + diplomaticTerm.ToString() + ": ";
				// Each term shows the evaluation at the same index, or NaN when the evaluation
				// array is missing or shorter. For example, 3 terms and 2 evaluations print NaN
				// for the third.
				if (this.DiplomaticTermEvaluations != null && i < this.DiplomaticTermEvaluations.Length)
				{
					termsDescription += this.DiplomaticTermEvaluations[i];
				}
				else
				{
					termsDescription += "NaN";
				}
				// A newline goes only between entries, so the text does not end with one.
				if (i < this.DiplomaticTerms.Length - 1)
				{
					termsDescription += "\n";
				}
			}
		}
		return $"{base.ToString()}, {((this.DiplomaticTerms != null) ? this.DiplomaticTerms.Length : 0)} terms, {((this.DiplomaticTermEvaluations != null) ? this.DiplomaticTermEvaluations.Length : 0)} evaluations\n{termsDescription}";
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ReferenceEmpireIndex = reader.ReadInt32();
		this.TargetedEmpireIndex = reader.ReadInt32();
		// Every term takes at least one byte, the length prefix of its type name string, so the
		// count is checked against 1 byte per item.
		int termCount = OrderGetAIDiplomaticTermEvaluation.ReadCount(reader, 1);
		this.DiplomaticTerms = new DiplomaticTerm[termCount];
		int i;
		for (i = 0; i < this.DiplomaticTerms.Length; i++)
		{
			DiplomaticTerm diplomaticTerm = null;
			string termTypeName = reader.ReadString();
			if (!string.IsNullOrEmpty(termTypeName))
			{
				// Resolves the full name that Pack wrote. Without an assembly qualifier,
				// Type.GetType only searches the calling assembly and mscorlib.
				Type type = Type.GetType(termTypeName);
				if (type == null)
				{
					throw new Exception("Can't get diplomatic term type " + termTypeName);
				}
				// Only concrete types assignable to DiplomaticTerm are accepted, so any other type
				// name in the stream ends in an exception instead of an instance.
				if (type.IsAbstract || !typeof(DiplomaticTerm).IsAssignableFrom(type))
				{
					throw new Exception("Can't create instance of type " + termTypeName);
				}
				// GetUninitializedObject runs no constructor, so the term's fields stay at their
				// default values until its Unpack fills them.
				diplomaticTerm = (System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type) as DiplomaticTerm);
				if (diplomaticTerm == null)
				{
					throw new Exception("Can't create instance of type " + termTypeName);
				}
				diplomaticTerm.Unpack(reader);
			}
			this.DiplomaticTerms[i] = diplomaticTerm;
		}
		// Each float takes 4 bytes, so a count of 10 needs at least 40 bytes left in a seekable
		// stream.
		int evaluationCount = OrderGetAIDiplomaticTermEvaluation.ReadCount(reader, 4);
		this.DiplomaticTermEvaluations = new float[evaluationCount];
		for (i = 0; i < this.DiplomaticTermEvaluations.Length; i++)
		{
			this.DiplomaticTermEvaluations[i] = reader.ReadSingle();
		}
	}

	/// <summary>
	/// Reads an Int32 count and rejects a negative value. On a seekable stream it also rejects a
	/// count whose minimum size exceeds the bytes left: count 100 at 4 bytes each needs 400
	/// remaining. The long cast keeps the product from overflowing int. A non-seekable stream gets
	/// only the sign check.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minimumBytesPerItem)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new Exception("Invalid element count " + count);
		}
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && (long)count * minimumBytesPerItem > stream.Length - stream.Position)
		{
			throw new Exception("Invalid element count " + count);
		}
		return count;
	}
}
