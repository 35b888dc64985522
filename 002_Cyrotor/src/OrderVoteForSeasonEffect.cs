/*
 * Carries an empire's votes for a named season effect. It packs empire index, effect name, vote
 * count and vote cost after the base order. It declares its own EmpireIndex property, which the
 * constructor sets and Pack writes.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Xml.XPath;

public class OrderVoteForSeasonEffect : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderVoteForSeasonEffect";

	[Order.Flow(Order.Control.Changeable)]
	public int EmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Changeable)]
	public string SeasonEffectName { get; private set; }

	[Order.Flow(Order.Control.Changeable)]
	public int VoteCount { get; private set; }

	/// <summary>
	/// The constructor does not set VoteCost, so it stays 0 until assigned; it is still packed, as
	/// the last field.
	/// </summary>
	[Order.Flow(Order.Control.ChangeableByTarget)]
	public float VoteCost { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderVoteForSeasonEffect.AuthenticationPath;
		}
	}

	public OrderVoteForSeasonEffect(int empireIndex, string seasonEffectName, int voteCount)
	{
		this.EmpireIndex = empireIndex;
		this.SeasonEffectName = seasonEffectName;
		this.VoteCount = voteCount;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.SeasonEffectName);
		writer.Write(this.VoteCount);
		writer.Write(this.VoteCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.SeasonEffectName = reader.ReadString();
		this.VoteCount = reader.ReadInt32();
		this.VoteCost = reader.ReadSingle();
	}
}
