/*
 * Saves and loads a movement capacity and a list of road indices as XML. The capacity is an
 * attribute of the enclosing element. The roads are a Roads element with a Count attribute and one
 * Road child holding each index.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class CadastralMap : IXmlSerializable
{
	public CadastralMap()
	{
	}

	public void ReadXml(XmlReader reader)
	{
		// This is read before ReadStartElement because it is an attribute of the enclosing
		// element; the Count attribute below is then read from the Roads start tag before entering
		// it.
		this.ConnectedMovementCapacity = (PathfindingMovementCapacity)reader.GetAttribute<int>("ConnectedMovementCapacity");
		reader.ReadStartElement();
		this.Roads = null;
		int roadCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Roads");

		// A count of 0 leaves Roads null, so an empty list that was saved loads back as null
		// rather than as an empty list.
		if (roadCount > 0)
		{
			this.Roads = new List<ushort>(roadCount);
			for (int i = 0; i < roadCount; i++)
			{
				// Each Road element carries only an Index attribute, so the attribute is read and
				// the element skipped.
				ushort roadIndex = reader.GetAttribute<ushort>("Index");
				reader.Skip("Road");
				this.Roads.Add(roadIndex);
			}
		}

		reader.ReadEndElement("Roads");
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("ConnectedMovementCapacity", (int)this.ConnectedMovementCapacity);
		writer.WriteStartElement("Roads");

		// A null list is written as Count 0 with no Road children, which ReadXml reads back as
		// null.
		if (this.Roads == null)
		{
			writer.WriteAttributeString<int>("Count", 0);
		}
		else
		{
			writer.WriteAttributeString<int>("Count", this.Roads.Count);
			for (int i = 0; i < this.Roads.Count; i++)
			{
				writer.WriteStartElement("Road");
				writer.WriteAttributeString<ushort>("Index", this.Roads[i]);
				writer.WriteEndElement();
			}
		}

		writer.WriteEndElement();
	}

	public List<ushort> Roads { get; set; }

	public PathfindingMovementCapacity ConnectedMovementCapacity { get; set; }
}
