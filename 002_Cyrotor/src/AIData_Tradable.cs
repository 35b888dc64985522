/*
 * Base AI record for one tradable: Initialize stores it, Release clears it, RunAIThread does
 * nothing, ReadXml only consumes the start element, and WriteXml writes the tradable's UID.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor;

public class AIData_Tradable
{
	public ITradable Tradable
	{
		get;
		set;
	}

	public virtual void Initialize(ITradable tradable)
	{
		this.Tradable = tradable;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
	}
	
	public virtual void Release()
	{
		this.Tradable = null;
	}
	
	public virtual void RunAIThread()
	{
	}
	
	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("TradableUid", this.Tradable.UID);
	}
}
