/*
 * Defines a diplomatic relation state loaded from XML, with an optional automatic transition to
 * another state after a number of turns and a list of ability changes. The static helper ranks the
 * known states so they can be compared, and Names holds their fixed keys.
 */
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class DiplomaticRelationState : DatatableElement
{
	public class Transition
	{
		public Transition()
		{
		}
		
		[XmlAttributeAttribute("TurnDurationPrerequisite")]
		public int TurnDurationPrerequisite
		{
			get;
			set;
		}
		
		[XmlIgnoreAttribute]
		public StaticString DestinationState
		{
			get;
			protected set;
		}

		[XmlAttributeAttribute("DestinationState")]
		public string XmlSerializableDestinationState
		{
			get
			{
				return this.DestinationState;
			}
			set
			{
				this.DestinationState = value;
			}
		}
		
		/// <summary>
		/// Remaining turns before the automatic transition: the prerequisite from the relation's
		/// current state's AutomaticTransition is scaled by the owner empire's game speed
		/// multiplier and rounded, then added to the turn the state began. Example: begun at turn
		/// 10, prerequisite 10, multiplier 1.5 gives 15 turns, so at turn 20 this returns 5; the
		/// result goes negative once that turn has passed.
		/// </summary>
		public int GetRemainingTurns(DiplomaticRelation diplomaticRelation)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			Game game = gameService.Game as Game;
			float gameSpeedMultiplier = game.Empires[diplomaticRelation.OwnerEmpireIndex].GetPropertyValue(SimulationProperties.GameSpeedMultiplier);
			int transitionDuration = Mathf.RoundToInt(diplomaticRelation.State.AutomaticTransition.TurnDurationPrerequisite * gameSpeedMultiplier);
			return diplomaticRelation.TurnAtTheBeginningOfTheState + transitionDuration - game.Turn;
		}
	}

	[XmlElementAttribute("DiplomaticRelationStateAutomaticTransition")]
	public DiplomaticRelationState.Transition AutomaticTransition
	{
		get;
		set;
	}

	[XmlElementAttribute("DiplomaticAbilityChange"), DefaultValueAttribute(false)]
	public DiplomaticAbilityChange[] DiplomaticAbilityChanges
	{
		get;
		set;
	}

	public DiplomaticRelationState()
	{
	}

	/// <summary>
	/// Orders states from hostile to friendly: War 0, ColdWar and Truce both 1, Peace 2, Alliance
	/// 3; Unknown, Dead and any other name give -1.
	/// </summary>
	public static int GetDiplomaticRelationStateValue(StaticString diplomaticRelationStateName)
	{
		if (diplomaticRelationStateName == DiplomaticRelationState.Names.War)
		{
			return 0;
		}
		if (diplomaticRelationStateName == DiplomaticRelationState.Names.ColdWar)
		{
			return 1;
		}
		if (diplomaticRelationStateName == DiplomaticRelationState.Names.Truce)
		{
			return 1;
		}
		if (diplomaticRelationStateName == DiplomaticRelationState.Names.Peace)
		{
			return 2;
		}
		if (diplomaticRelationStateName == DiplomaticRelationState.Names.Alliance)
		{
			return 3;
		}
		return -1;
	}
	
	public static class Names
	{
		public static readonly StaticString Unknown = new StaticString("DiplomaticRelationStateUnknown");
		
		public static readonly StaticString Dead = new StaticString("DiplomaticRelationStateDead");
		
		public static readonly StaticString War = new StaticString("DiplomaticRelationStateWar");
		
		public static readonly StaticString Truce = new StaticString("DiplomaticRelationStateTruce");
		
		public static readonly StaticString ColdWar = new StaticString("DiplomaticRelationStateColdWar");
		
		public static readonly StaticString Peace = new StaticString("DiplomaticRelationStatePeace");
		
		public static readonly StaticString Alliance = new StaticString("DiplomaticRelationStateAlliance");
	}
}
