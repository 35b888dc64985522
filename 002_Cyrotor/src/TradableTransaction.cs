/*
 * Records one completed market transaction: the empire index, turn, reference name, quantity,
 * price and transaction type. Every property but Price is set only by the full constructor or by
 * ReadXml. The XML form holds only attributes: ReferenceName sits under "GuiElementReferenceName"
 * and Type is stored as a byte.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Game;

public class TradableTransaction : Cyrotor.Xml.Serialization.IXmlSerializable
{
	public uint EmpireIndex { get; private set; }

	public string ReferenceName { get; private set; }

	public float Price { get; set; }

	public float Quantity { get; private set; }

	public uint Turn { get; private set; }

	public TradableTransactionType Type { get; private set; }

	/// <summary>
	/// Leaves every value at its default until ReadXml fills it in.
	/// </summary>
	public TradableTransaction()
	{
	}

	public TradableTransaction(TradableTransactionType tradableTransactionType, uint empireIndex, uint turn, string referenceName, float quantity, float price)
	{
		this.Type = tradableTransactionType;
		this.EmpireIndex = empireIndex;
		this.Turn = turn;
		this.ReferenceName = referenceName;
		this.Quantity = quantity;
		this.Price = price;
	}

	public void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		// All attributes must be read while the reader is still on the element; ReadStartElement
		// then moves past it.
		this.EmpireIndex = reader.GetAttribute<uint>("EmpireIndex");
		this.ReferenceName = reader.GetAttribute<string>("GuiElementReferenceName");
		this.Price = reader.GetAttribute<float>("Price");
		this.Quantity = reader.GetAttribute<float>("Quantity");
		this.Turn = reader.GetAttribute<uint>("Turn");
		this.Type = (TradableTransactionType)reader.GetAttribute<byte>("TradableTransactionType");
		reader.ReadStartElement();
	}

	public void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		writer.WriteAttributeString<uint>("EmpireIndex", this.EmpireIndex);
		writer.WriteAttributeString("GuiElementReferenceName", this.ReferenceName);
		writer.WriteAttributeString<float>("Price", this.Price);
		writer.WriteAttributeString<float>("Quantity", this.Quantity);
		writer.WriteAttributeString<uint>("Turn", this.Turn);
		writer.WriteAttributeString<byte>("TradableTransactionType", (byte)this.Type);
	}
}
