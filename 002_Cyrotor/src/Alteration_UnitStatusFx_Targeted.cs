/*
 * Damage-target variant of the unit status effect: it selects the damage prefab, plays or fades it
 * on the targeted event, and shifts it when the unit's position changes.
 */
using Cyrotor;
using UnityEngine;

public class Alteration_UnitStatusFx_Targeted : Alteration_UnitStatusFx
{
	private readonly StaticString name = new StaticString("Alteration_UnitStatusFx_Targeted");
	public override StaticString Name
	{
		get
		{
			return name;
		}
	}
	
	public static string TargetedFxName = @"Prefabs/Effects/BattleInteraction/FX_UnitAttack_Damage_01";
	
	/// <summary>
	/// The targeted event plays the effect for a true bool parameter and stops it otherwise. A
	/// position change without a Vector3 translates by zero. Every event passes.
	/// </summary>
	public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		if(eventName == Alteration.Events.UnitStatusFxTargeted)
		{
			bool isActive = false;
			if(parameters.Length >= 1 && parameters[0] is bool)
			{
				isActive = (bool)parameters[0];
			}
			
			if(isActive)
			{
				PlayFx();
			}
			else
			{
				StopFx();
			}
		}
		else if(eventName == Alteration.Events.UnitPositionChanged)
		{
			Vector3 positionDifference = Vector3.zero;
			if(parameters.Length >= 1 && parameters[0] is Vector3)
			{
				positionDifference = (Vector3)parameters[0];
			}
			
			TranslateFx(positionDifference);
		}
		
		return Response.Pass;
	}
	
	public override void OnAlterationAdded()
	{
		// Assigned first because the base method loads this prefab.
		statusFxPrefabName = TargetedFxName;
		
		base.OnAlterationAdded();
	}
}
