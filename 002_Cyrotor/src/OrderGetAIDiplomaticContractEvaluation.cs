/*
 * Carries a request for the AI's evaluation of a diplomatic contract, identified by its GUID, with
 * the resulting score marked as server-controlled. Pack writes the GUID as a 64-bit value and then
 * the score as a float. Unpack reads them back in that order after the base fields.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderGetAIDiplomaticContractEvaluation : Order
{
	/// <summary>
	/// Only the contract's GUID is stored; a null contract throws ArgumentNullException.
	/// </summary>
	public OrderGetAIDiplomaticContractEvaluation(DiplomaticContract contract)
	{
		if (contract == null)
		{
			throw new ArgumentNullException("contract");
		}
		this.ContractGUID = contract.GUID;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderGetAIDiplomaticContractEvaluation");

    [Order.Flow(Order.Control.Server)]
	public float AIEvaluationScore { get; set; }

    [Order.Flow(Order.Control.Client)]
	public GameEntityGUID ContractGUID { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderGetAIDiplomaticContractEvaluation.AuthenticationPath;
		}
	}

    public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContractGUID);
		// The score is written whether or not it has been set, so a new order sends 0.
		writer.Write(this.AIEvaluationScore);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", ContractGUID {0:X8} AIEvaluation {1}.", this.ContractGUID, this.AIEvaluationScore);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContractGUID = (GameEntityGUID)reader.ReadUInt64();
		this.AIEvaluationScore = reader.ReadSingle();
	}
}
