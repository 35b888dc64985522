/*
 * Defines the AI entity for a naval empire: after the base layers it adds naval production, raider
 * and encounter layers, and leaves initialization and release to the base class.
 */
using System.Collections;

public class AIEntity_NavalEmpire : AIEntity
{
	public AIEntity_NavalEmpire(Empire empire) : base(empire) { }

	public override IEnumerator Initialize()
	{
		yield return base.Initialize();
		yield break;
	}

	public override void Release()
	{
		base.Release();
	}

	protected override void RegisterLayers()
	{
		base.RegisterLayers();
		this.AddLayer(new AILayer_NavalProduction());
		this.AddLayer(new AILayer_Raiders());
		this.AddLayer(new AILayer_Encounter());
	}
}
