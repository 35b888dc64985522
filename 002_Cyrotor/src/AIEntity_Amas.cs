/*
 * An AI entity that exposes its player's blackboard and, after the base layers, registers a
 * resource layer and a diplomacy layer. Its Initialize and Load only run the base coroutines.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Endless.Fantasy.Contextes;

public class AIEntity_Amas : AIEntity
{
	public AIEntity_Amas(Empire empire) : base(empire)
	{
	}

	public Blackboard Blackboard
	{
		get
		{
			return this.AIPlayer.Blackboard;
		}
	}

	public override IEnumerator Initialize()
	{
		yield return base.Initialize();
		yield break;
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		yield break;
	}

	protected override void RegisterLayers()
	{
		// The base layers are registered first, so these two are added after them.
		base.RegisterLayers();
		base.AddLayer(new AILayer_ResourceAmas());
		base.AddLayer(new AILayer_DiplomacyAmas());
	}
}
