/*
 * Hands out increasing 64-bit identifiers for AI entities and saves the next one as an XML
 * attribute, so numbering carries on after a load. Initialize registers the helper as a service.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.WorldGenerator.Generator;

public class AIEntityGUIDAIHelper : AIHelper, IAIEntityGUIDAIHelper, IService
{
	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		this.nextAvailableAIEntityGUID = reader.GetAttribute<ulong>("nextAvailableAIEntityGUID");
		base.ReadXml(reader);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteAttributeString<ulong>("nextAvailableAIEntityGUID", this.nextAvailableAIEntityGUID);
	}

	/// <summary>
	/// Returns the counter, then advances it: the first call gives 1, the next 2, so this counter
	/// never issues 0.
	/// </summary>
	public ulong GenerateAIEntityGUID()
	{
		ulong result = this.nextAvailableAIEntityGUID;
		this.nextAvailableAIEntityGUID += 1UL;
		return result;
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, global::Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		serviceContainer.AddService<IAIEntityGUIDAIHelper>(this);
		yield break;
	}

	private ulong nextAvailableAIEntityGUID = 1UL;
}
