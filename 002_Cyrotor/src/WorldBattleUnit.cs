/*
 * Drives the on-screen side of one battle unit: it mirrors its EncounterUnit's health, targets and
 * round state onto its pawns, a socle under the unit and alteration events. Ignite must finish
 * before the unit works, because it builds the state machine, the pending-instruction and target
 * lists, hooks EncounterUnit events and re-enables the component that Awake disabled. Each frame,
 * Update runs queued battle events one at a time, raises MainStatesFinished and AllEventsFinished
 * once the unit is idle, and syncs living pawns to health after hits. Hits go from
 * BuildHitInformation through ApplyHit into the attacker's pending simulation instructions, which
 * are merged and then applied to the units they name. RoundStart, TargetingPhaseStart and RoundEnd
 * bracket each round and reset the state shared between these paths.
 */
#define UNITY_ASSERTIONS
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Every pawn loop in this class walks base.WorldPawns, and GetFreeFormationIndices treats that
/// array's length as the number of formation slots.
/// </summary>
public class WorldBattleUnit : BaseWorldUnit<WorldBattlePawn>, IWorldBattleEventQueue<WorldBattleUnit>, IWorldBattleEventCompliant
{
	/// <summary>
	/// Tracks whether the standard target feedback is shown, so DisplayAvailableTargetsFeedback can
	/// skip a call that would not change anything.
	/// </summary>
	public bool AreAvailableTargetsDisplayed
	{
		get;
		private set;
	}

	public List<UnitAvailableTarget> AvailableTargets
	{
		get;
		private set;
	}

	/// <summary>
	/// When non-null, selection feedback uses this list instead of AvailableTargets;
	/// EncounterUnit_TargetingIntentionChanged replaces it.
	/// </summary>
	public List<GameEntityGUID> AvailableOpportunityTargets
	{
		get;
		set;
	}

	/// <summary>
	/// Reset to true at each RoundStart and TargetingPhaseStart; TargetingPhaseStart clears it when
	/// the active player's empire is not this unit's empire.
	/// </summary>
	public bool CanShowItsTarget
	{
		get;
		set;
	}

	/// <summary>
	/// Effects that have landed on this unit; each RoundEnd counts their RemainingRound down and
	/// drops the expired ones.
	/// </summary>
	public List<BattleEffectUpdateInstruction> ActiveBattleEffectInstructions
	{
		get;
		set;
	}

	/// <summary>
	/// The event at the head of the queue while it runs; it is dequeued only once it reports
	/// IsFinished.
	/// </summary>
	public WorldBattleEvent<WorldBattleUnit> CurrentRunningEvent
	{
		get;
		private set;
	}

	public WorldBattleUnit TargetCurrent
	{
		get;
		set;
	}

	/// <summary>
	/// The target announced through TargetChanged and counted by StartBeingTargeted; SetTarget is
	/// the only path here that keeps those two in step.
	/// </summary>
	public WorldBattleUnit TargetTheorical
	{
		get;
		set;
	}

	public WorldBattleUnitCursorTarget CursorTarget
	{
		get;
		private set;
	}

	/// <summary>
	/// Falls back to 0 when there is no EncounterUnit, which is the case before Ignite assigns one
	/// and after Release clears it.
	/// </summary>
	public float ArmorCurrent
	{
		get
		{
			if (this.EncounterUnit != null)
			{
				return this.EncounterUnit.GetPropertyValue(SimulationProperties.Armor);
			}
			return 0f;
		}
	}

	public float HealthCurrent
	{
		get
		{
			if (this.EncounterUnit != null)
			{
				return this.EncounterUnit.GetPropertyValue(SimulationProperties.Health);
			}
			return 0f;
		}
	}

	public EncounterUnit EncounterUnit
	{
		get;
		private set;
	}

	/// <summary>
	/// Gate for EventUpdate: while false, no new queued event is started, but an event already
	/// running keeps executing.
	/// </summary>
	public bool CheckNewBattleEvents
	{
		get;
		set;
	}

	public bool IsActive
	{
		get;
		private set;
	}

	public int LinkedContenderActionID
	{
		get;
		set;
	}

	public int MainStatesToPlayThisRoundCount
	{
		get;
		set;
	}

	public int MainStatesDoneThisRoundCount
	{
		get;
		set;
	}

	/// <summary>
	/// True outside a round, when no main states are planned, or while some remain. For example,
	/// with 2 to play and 1 done, HasPlayedMainStates is false, so the unit is ready.
	/// </summary>
	public bool IsReadyToPlay
	{
		get
		{
			return !this.EncounterUnit.Contender.IsInARound || this.MainStatesToPlayThisRoundCount == 0 || !this.HasPlayedMainStates;
		}
	}

	public bool HasPlayedMainStates
	{
		get
		{
			// With both counts at 0 this is already true, so a unit with nothing to play reports
			// its main actions finished as soon as it is idle.
			return this.MainStatesDoneThisRoundCount >= this.MainStatesToPlayThisRoundCount;
		}
	}

	public bool HasRunningBattleVisualEffects
	{
		get
		{
			return this.runningBattleVisualEffectsCount > 0;
		}
	}

	public WorldPosition[] ReachablePositions
	{
		get;
		set;
	}

	public bool RoundActionsFinished
	{
		get;
		private set;
	}

	/// <summary>
	/// Assigning a report restarts playback from its first instruction by resetting
	/// UnitReportNextInstructionIndex.
	/// </summary>
	public RoundUnitReport UnitReport
	{
		get
		{
			return this.unitReport;
		}
		set
		{
			this.unitReport = value;
			this.UnitReportNextInstructionIndex = 0;
		}
	}

	public int UnitReportNextInstructionIndex
	{
		get;
		set;
	}

	public int UnitRoundRank
	{
		get;
		set;
	}

	public WorldEncounter WorldEncounter
	{
		get;
		set;
	}

	public ContenderState ContenderState
	{
		get
		{
			if (this.EncounterUnit != null && this.EncounterUnit.Contender != null)
			{
				return this.EncounterUnit.Contender.ContenderState;
			}
			return global::ContenderState.Invalid;
		}
	}

	/// <summary>
	/// Any state other than Idle counts as action, Wait included.
	/// </summary>
	public bool IsInAction
	{
		get
		{
			return !(this.finiteStateMachine.CurrentState is WorldBattleUnitState_Idle);
		}
	}

	public bool IsMoving
	{
		get
		{
			return this.finiteStateMachine.CurrentState is WorldBattleUnitState_Move;
		}
	}

	public bool IsPlayingHisTurn
	{
		get;
		set;
	}

	public bool PawnsCanBeInterrupted
	{
		get;
		set;
	}

	public bool Dead
	{
		get;
		private set;
	}

	public override bool CanDeactivateAnimatorConstraint
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Holds both single-target and AOE hits this unit deals; it is cleared at RoundStart and
	/// TargetingPhaseStart.
	/// </summary>
	public List<WorldBattleUnit.IHitInformation> HitInformationGiven { get; set; }

	/// <summary>
	/// Applies every pending hit whose method matches, such as OnHit from OnAttackEnd. Each
	/// ApplyHit only queues simulation instructions on this unit, so the queue is flushed once at
	/// the end if anything was added.
	/// </summary>
	public void ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod applicationMethod)
	{
		if (this.HitInformationGiven != null && this.HitInformationGiven.Count > 0)
		{
			int appliedInstructionCount = 0;
			for (int i = 0; i < this.HitInformationGiven.Count; i++)
			{
				if (!this.HitInformationGiven[i].HasBeenApplied)
				{
					if (this.HitInformationGiven[i].ApplicationMethod == applicationMethod)
					{
						appliedInstructionCount += this.HitInformationGiven[i].ApplyHit(this);
					}
				}
			}
			if (appliedInstructionCount > 0)
			{
				this.ApplyPendingSimulationInstructions();
			}
		}
	}

	/// <summary>
	/// Used for hits that wait for a named visual effect to end. A hit fires only when its
	/// application data names that effect and it accepts the target; AOE hits accept any target.
	/// </summary>
	public void ApplyHitInformationGivenByBattleVisualEffect(StaticString battleVisualEffectName, WorldBattleUnit target)
	{
		if (this.HitInformationGiven == null || this.HitInformationGiven.Count <= 0)
		{
			return;
		}
		int appliedInstructionCount = 0;
		for (int i = 0; i < this.HitInformationGiven.Count; i++)
		{
			if (!this.HitInformationGiven[i].HasBeenApplied)
			{
				// ApplicationData is stored as a string and is converted to StaticString so it can
				// be compared with the effect name.
				if (this.HitInformationGiven[i].ApplicationMethod == BattleEffect.BattleEffectRealizationApplicationMethod.OnVisualEffectEnd && (StaticString)this.HitInformationGiven[i].ApplicationData == battleVisualEffectName && this.HitInformationGiven[i].IsCompatibleWithTarget(target))
				{
					appliedInstructionCount += this.HitInformationGiven[i].ApplyHit(this);
				}
			}
		}
		if (appliedInstructionCount > 0)
		{
			this.ApplyPendingSimulationInstructions();
		}
	}

	/// <summary>
	/// Applies an external list, such as the per-target lists of an AOE hit, through this unit's
	/// pending queue, skipping entries already applied.
	/// </summary>
	public void ApplyHitInformation(List<WorldBattleUnit.HitInformation> hitInformation)
	{
		if (hitInformation != null && hitInformation.Count > 0)
		{
			int appliedInstructionCount = 0;
			for (int i = 0; i < hitInformation.Count; i++)
			{
				if (!hitInformation[i].HasBeenApplied)
				{
					appliedInstructionCount += hitInformation[i].ApplyHit(this);
				}
			}
			if (appliedInstructionCount > 0)
			{
				this.ApplyPendingSimulationInstructions();
			}
		}
	}

	/// <summary>
	/// The hit is only recorded here; nothing changes on either unit until an Apply method matches
	/// its application method.
	/// </summary>
	public void BuildHitInformation(WorldBattleUnit target, BattleEffectUpdateInstruction battleEffectInstruction)
	{
		WorldBattleUnit.HitInformation hitInformation = new WorldBattleUnit.HitInformation(this, target, battleEffectInstruction);
		this.HitInformationGiven.Add(hitInformation);
	}

	/// <summary>
	/// Groups the effect instructions of an area action by target. Only
	/// BattleEffectUpdateInstruction entries with a valid target GUID become per-target hits, and
	/// several instructions for one target share that target's list.
	/// </summary>
	public void BuildHitInformation(BattleActionAOEInstruction battleActionAOEInstruction)
	{
		WorldBattleUnit.HitInformationAOE hitInformationAOE = new WorldBattleUnit.HitInformationAOE(this, battleActionAOEInstruction);
		for (int i = 0; i < battleActionAOEInstruction.ReportInstructions.Count; i++)
		{
			if (battleActionAOEInstruction.ReportInstructions[i] is BattleEffectUpdateInstruction)
			{
				BattleEffectUpdateInstruction battleEffectUpdateInstruction = battleActionAOEInstruction.ReportInstructions[i] as BattleEffectUpdateInstruction;
				if (battleEffectUpdateInstruction.TargetGUID.IsValid)
				{
					WorldBattleUnit worldBattleUnitByGUID = this.WorldEncounter.GetWorldBattleUnitByGUID(battleEffectUpdateInstruction.TargetGUID);
					WorldBattleUnit.HitInformation hitInformation = new WorldBattleUnit.HitInformation(this, worldBattleUnitByGUID, battleEffectUpdateInstruction);
					hitInformationAOE.AddHitInformation(worldBattleUnitByGUID, hitInformation);
				}
			}
		}
		this.HitInformationGiven.Add(hitInformationAOE);
	}

	/// <summary>
	/// Called from HitInformation.ApplyHit on the target. Pawn deaths are not resolved here: the
	/// flag set at the end makes Update rerun KillOrResurrectPawns once pawns can be interrupted.
	/// </summary>
	public void ReceiveHit(WorldBattleUnit.HitInformation hitInformation)
	{
		// The visual notification and the active-effect record need the instruction and the
		// encounter's director; without them, only the flag is set.
		if (hitInformation.BattleEffectInstruction != null && this.WorldEncounter != null && this.WorldEncounter.WorldBattleDirector != null)
		{
			this.WorldEncounter.WorldBattleDirector.NotifyBattleVisualEffectToUnitAndPawns(hitInformation.AttackerUnit, this, Alteration.Events.BattleActionApplied, hitInformation.BattleEffectInstruction.BattleEffectName, hitInformation.BattleEffectInstruction);
			this.AddActiveBattleEffectInstruction(hitInformation.BattleEffectInstruction);
		}
		this.hitHasJustBeenReceived = true;
	}

	public List<WorldBattleUnit.TakeDamage> DamageTaken
	{
		get
		{
			return this.damageTaken;
		}
	}

	/// <summary>
	/// Unlike HealthCurrent, these read the base Unit rather than the EncounterUnit, and have no
	/// null fallback.
	/// </summary>
	public float MaximumHealth
	{
		get
		{
			return this.Unit.GetPropertyValue(SimulationProperties.MaximumHealth);
		}
	}

	public float BattleMovement
	{
		get
		{
			return this.Unit.GetPropertyValue(SimulationProperties.BattleMovement);
		}
	}

	public float BattleMaximumMovement
	{
		get
		{
			return this.Unit.GetPropertyValue(SimulationProperties.BattleMaximumMovement);
		}
	}

	public bool Highlighted
	{
		get
		{
			return this.CursorTarget.Highlighted;
		}
	}

	[ToutePourrite]
	protected virtual void OnGUI()
	{
		// ShowHighlight only raises the highlight to full strength; OnGuiPartUpdate fades it once
		// the cursor highlight is gone.
		GUI.depth = 10;
		this.ShowHighlight();
	}

	/// <summary>
	/// Needs the camera service. SetupFactionColor runs before the socle exists, so the socle gets
	/// guiColor directly after it is created.
	/// </summary>
	[ToutePourrite]
	private void InitializeGUI()
	{
		ICameraService cameraService = Services.GetService<ICameraService>();
		Diagnostics.Assert(cameraService != null);
		this.camera = cameraService.Camera;
		this.SetupFactionColor();
		if (this.SoclePrefab != null)
		{
			this.socle = (UnityEngine.Object.Instantiate(this.SoclePrefab) as GameObject);
			this.socle.transform.parent = base.transform;
			// Both socles are parented to the unit and lifted 0.01 units above its origin, so they
			// move with it.
			this.socle.transform.localPosition = new Vector3(0f, 0.01f, 0f);
			this.socle.GetComponent<Renderer>().material.color = this.guiColor;
		}
		if (this.HighlightSoclePrefab != null)
		{
			this.highlightSocle = (UnityEngine.Object.Instantiate(this.HighlightSoclePrefab) as GameObject);
			this.highlightSocle.transform.parent = base.transform;
			this.highlightSocle.transform.localPosition = new Vector3(0f, 0.01f, 0f);
			// The highlight socle starts hidden; ShowHighlight turns it on.
			this.highlightSocle.SetActive(false);
		}
	}

	[ToutePourrite]
	private void HideSocle()
	{
		if (this.socle != null)
		{
			this.socle.GetComponent<Renderer>().enabled = false;
		}
	}

	[ToutePourrite]
	private void ShowSocle()
	{
		if (this.socle != null)
		{
			this.socle.GetComponent<Renderer>().enabled = true;
		}
	}

	/// <summary>
	/// Does nothing without a base socle, even when a highlight socle exists.
	/// </summary>
	[ToutePourrite]
	private void ShowHighlight()
	{
		if (this.socle == null)
		{
			return;
		}
		if (this.Highlighted)
		{
			this.highlightIntensity = 1f;
			if (this.highlightSocle != null)
			{
				this.highlightSocle.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, this.highlightIntensity);
				this.highlightSocle.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Fades the highlight after hover ends. Each frame, intensity is multiplied by e^(-10·dt) and
	/// reduced by 0.005·dt. At 60 fps, 1 becomes about 0.852 per frame, and the linear term brings
	/// it to exactly 0 after roughly a second, when the socle is hidden.
	/// </summary>
	private void OnGuiPartUpdate()
	{
		if (this.highlightSocle != null && this.highlightIntensity > 0f && !this.Highlighted)
		{
			float deltaTime = Time.deltaTime;
			this.highlightIntensity = Math.Max(0f, this.highlightIntensity * (float)Math.Exp((double)(-10f * deltaTime)) - 0.005f * deltaTime);
			if (this.highlightIntensity > 0f)
			{
				this.highlightSocle.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, this.highlightIntensity);
				return;
			}
			this.highlightIntensity = 0f;
			this.highlightSocle.SetActive(false);
		}
	}

	private void DrawDamageTaken()
	{
		for (int i = 0; i < this.damageTaken.Count; i++)
		{
			Vector3 labelOffset = Vector3.zero;
			if (this.damageTaken[i].WorldOrientation != WorldOrientation.Undefined)
			{
				Quaternion q = this.damageTaken[i].WorldOrientation.ToQuaternion();
				labelOffset = q * Vector3.forward;
				labelOffset.Normalize();
				labelOffset *= Hexagon.One.Radius * 0.8f;
				if (this.damageTaken[i].Ranged)
				{
					labelOffset *= 0.5f;
				}
			}
			Vector3 screenPosition = this.camera.WorldToScreenPoint(base.gameObject.transform.position + labelOffset);
			GUI.depth = 5;
			GUI.color = this.damageTaken[i].AttackerColor;
			GUI.backgroundColor = this.damageTaken[i].AttackerColor;
			GUI.contentColor = this.damageTaken[i].AttackerColor;
			int fontSize = GUI.skin.label.fontSize;
			GUI.skin.label.fontSize = (int)(fontSize * 1.2f);
			GUI.Label(new Rect(screenPosition.x, Screen.height - screenPosition.y, 50f, 20f), this.damageTaken[i].Damage.ToString());
			GUI.depth = 0;
			GUI.skin.label.fontSize = fontSize;
		}
	}

	~WorldBattleUnit()
	{
		this.WorldEncounter = null;
	}

	private GameObject socle;

	private GameObject highlightSocle;

	private float highlightIntensity;

	private Camera camera;

	private Color guiColor;

	private List<WorldBattleUnit.TakeDamage> damageTaken = new List<WorldBattleUnit.TakeDamage>();

	/// <summary>
	/// Number of units currently targeting this one; the targeted effect is shown while it is above
	/// zero.
	/// </summary>
	private int currentTargetersCount;

	/// <summary>
	/// Set by ReceiveHit and cleared by Update after pawns are synced to health.
	/// </summary>
	private bool hitHasJustBeenReceived;

	/// <summary>
	/// Pawn deaths already shown; KillOrResurrectPawns compares it with the count derived from
	/// health.
	/// </summary>
	private int numberOfDeadPawns;

	private bool isSelectedAsTarget;

	/// <summary>
	/// Set by DeploymentStart and cleared by DeploymentEnd, which Update calls once the event queue
	/// empties or RoundStart calls early.
	/// </summary>
	private bool isPerformingDeployment;

	private bool isPerformingTargetingPhase;

	/// <summary>
	/// Set when health reaches zero and pawns start dying, and cleared by PerformDeath;
	/// HasFinishedDeathSequence polls pawns only while it is set.
	/// </summary>
	private bool isPerformingDeathSequence;

	private RoundUnitReport unitReport;

	private FiniteStateMachine finiteStateMachine;

	private int runningBattleVisualEffectsCount;

	/// <summary>
	/// Events run one at a time in arrival order through EventUpdate; RoundStart discards whatever
	/// is left.
	/// </summary>
	private Queue<WorldBattleEvent<WorldBattleUnit>> worldBattleEventQueue = new Queue<WorldBattleEvent<WorldBattleUnit>>();

	/// <summary>
	/// Simulation changes collected from hits and merged by AddPendingSimulationInstruction until
	/// ApplyPendingSimulationInstructions applies and clears them.
	/// </summary>
	private List<IReportSimulationInstruction> pendingSimulationInstructions;

	public UnityEngine.Object HpBarPrefab;

	public UnityEngine.Object SoclePrefab;

	public UnityEngine.Object HighlightSoclePrefab;

	private List<ImmolateVfxController> immolateVfxControllers;

	/// <summary>
	/// Backing field of the public UnitDie event.
	/// </summary>
	private EventHandler<WorldBattleUnitDieEventArgs> WorldBattleUnitWantToDie;

	/// <summary>
	/// Backing field of the public UnitReadyToDie event.
	/// </summary>
	private EventHandler<WorldBattleUnitDieEventArgs> UnitDyingIsOver;

	/// <summary>
	/// Backing field of MainStatesFinished; RoundStart sets it to null, so listeners must subscribe
	/// again each round.
	/// </summary>
	private EventHandler<WorldBattleUnitActionsFinishedEventArgs> BattleUnitActionsFinished;

	/// <summary>
	/// Backing field of AllEventsFinished; RoundStart resets it the same way.
	/// </summary>
	private EventHandler<WorldBattleUnitActionsFinishedEventArgs> AllWorldBattleUnitActionsFinished;

	public event EventHandler<WorldBattleUnitDieEventArgs> UnitDie
	{
		// The accessors are marked Synchronized, so adding and removing handlers takes the
		// instance lock.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.WorldBattleUnitWantToDie += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.WorldBattleUnitWantToDie -= value;
		}
	}

	public event EventHandler<WorldBattleUnitDieEventArgs> UnitReadyToDie
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.UnitDyingIsOver += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.UnitDyingIsOver -= value;
		}
	}

	public event EventHandler<WorldBattleUnitActionsFinishedEventArgs> MainStatesFinished
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.BattleUnitActionsFinished += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.BattleUnitActionsFinished -= value;
		}
	}

	public event EventHandler<WorldBattleUnitActionsFinishedEventArgs> AllEventsFinished
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.AllWorldBattleUnitActionsFinished += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.AllWorldBattleUnitActionsFinished -= value;
		}
	}

	public event EventHandler<WorldBattleUnitActionsFinishedEventArgs> AttackEnded;

	public event EventHandler<WorldBattleUnitTargetChangedEventArgs> TargetChanged;

	public void AddActiveBattleEffectInstruction(BattleEffectUpdateInstruction instruction)
	{
		this.ActiveBattleEffectInstructions.Add(instruction);
	}

	public void AddAvailableTarget(UnitAvailableTarget target)
	{
		this.AvailableTargets.Add(target);
	}

	/// <summary>
	/// An Add also notifies the event service; a Remove changes the descriptor without notifying.
	/// </summary>
	public void ApplySimulationDescriptorChangeInstruction(SimulationDescriptorChangeInstruction instruction)
	{
		if (instruction.InstructionAction == SimulationDescriptorChangeInstruction.Action.Add)
		{
			this.EncounterUnit.AddDescriptor(instruction.DescriptorReference.Name, instruction.SilentInstruction);
			IEventService eventService = Services.GetService<IEventService>();
			eventService.Notify(new EventOnApplySimulationDescriptorChange(this, instruction));
			return;
		}
		this.EncounterUnit.RemoveDescriptor(instruction.DescriptorReference.Name, instruction.SilentInstruction);
	}

	public void ApplySimulationPropertyChangeInstruction(SimulationPropertyChangeInstruction instruction)
	{
		this.EncounterUnit.SetPropertyBaseValue(instruction.PropertyName, instruction.Value, instruction.SilentInstruction, false);
	}

	public void ClearAvailableTargets()
	{
		this.AvailableTargets.Clear();
		if (this.AvailableOpportunityTargets != null)
		{
			this.AvailableOpportunityTargets.Clear();
		}
	}

	/// <summary>
	/// A dead unit has finished. While dying, every pawn whose animator has the death flag must
	/// report its own sequence finished; pawns without an animator constraint or the death flag are
	/// ignored. Otherwise the unit is not dying, so the answer is false.
	/// </summary>
	public bool HasFinishedDeathSequence()
	{
		if (this.Dead)
		{
			return true;
		}
		if (this.isPerformingDeathSequence)
		{
			for (int i = 0; i < base.WorldPawns.Length; i++)
			{
				if (!(base.WorldPawns[i].AnimatorConstraint == null) && base.WorldPawns[i].AnimatorConstraint.Death && !base.WorldPawns[i].HasFinishedDeathSequence())
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public void Enqueue(WorldBattleEvent<WorldBattleUnit> worldBattleEvent)
	{
		this.worldBattleEventQueue.Enqueue(worldBattleEvent);
	}

	/// <summary>
	/// Returns false only when the queue is empty; Update takes that as the cue to end the current
	/// phase and maybe signal AllEventsFinished.
	/// </summary>
	public bool EventUpdate()
	{
		if (this.worldBattleEventQueue.Count == 0)
		{
			return false;
		}
		if (this.CurrentRunningEvent == null && this.IsActive && this.CheckNewBattleEvents)
		{
			// Peek rather than Dequeue keeps the event in the queue while it runs, so the Count
			// check above stays nonzero until it finishes.
			this.CurrentRunningEvent = this.worldBattleEventQueue.Peek();
		}
		if (this.CurrentRunningEvent != null)
		{
			// Execute is called on every frame that the event still reports NeedExecution, so
			// multi-step events advance over several frames.
			if (this.CurrentRunningEvent.NeedExecution)
			{
				this.CurrentRunningEvent.Execute();
			}
			if (this.CurrentRunningEvent.IsFinished)
			{
				this.worldBattleEventQueue.Dequeue();
				this.CurrentRunningEvent = null;
			}
		}
		return true;
	}

	/// <summary>
	/// Sets the number of living pawns to the health share, rounding up. Example: MaximumHealth
	/// 100, Health 45, 5 pawns gives ceil(2.25) = 3 alive and 2 dead; with 0 dead before, 2 are
	/// killed. If health later rises to 80, ceil(4) = 4 alive, so 1 is resurrected.
	/// </summary>
	public void KillOrResurrectPawns(bool instantKill = false)
	{
		float maximumHealth = this.EncounterUnit.GetPropertyValue(SimulationProperties.MaximumHealth);
		float health = this.EncounterUnit.GetPropertyValue(SimulationProperties.Health);
		// Negative health is clamped so it cannot give a negative living count.
		health = Mathf.Max(health, 0f);
		float armor = this.EncounterUnit.GetPropertyValue(SimulationProperties.Armor);
		armor = Mathf.Max(armor, 0f);
		int alivePawnsCount = Mathf.CeilToInt(health / maximumHealth * WorldPawns.Length);
		int deadPawnsCount = base.WorldPawns.Length - alivePawnsCount;
		if (deadPawnsCount > this.numberOfDeadPawns)
		{
			int pawnsToKillCount = deadPawnsCount - this.numberOfDeadPawns;
			this.KillPawns(pawnsToKillCount, instantKill);
		}
		else if (deadPawnsCount < this.numberOfDeadPawns)
		{
			int pawnsToResurrectCount = this.numberOfDeadPawns - deadPawnsCount;
			this.ResurrectPawns(pawnsToResurrectCount);
		}
		// Zero health only starts the death sequence and raises UnitReadyToDie; PerformDeath marks
		// the unit Dead later.
		if (health <= 0f)
		{
			this.OnUnitReadyToDie();
		}
	}

	/// <summary>
	/// Removes the unit from play: its collider and socle are turned off, living pawns are queued
	/// to die with staggered delays, listeners are told, and Dead is set so RoundEnd will not run
	/// this again.
	/// </summary>
	public void PerformDeath(Unit killerUnit = null)
	{
		base.GetComponent<Collider>().enabled = false;
		this.HideSocle();
		for (int i = 0; i < base.WorldPawns.Length; i++)
		{
			if (base.WorldPawns[i].IsAlive)
			{
				// Each delay is the pawn index times a fresh random factor between 0.05 and 0.1.
				// Pawn 3, for example, starts dying between 0.15 s and 0.3 s, so the pawns fall in
				// a rough sequence.
				float time = i * UnityEngine.Random.Range(0.05f, 0.1f);
				WorldBattleEventPawnTriggerFlags dyingEvent = new WorldBattleEventPawnTriggerFlags(base.WorldPawns[i], WorldPawnAnimatorConstraint.PawnTriggerFlags.Dying, time);
				base.WorldPawns[i].Enqueue(dyingEvent);
				base.WorldPawns[i].AnimatorConstraint.Death = true;
				base.WorldPawns[i].AlterationController.NotifyEvent(Alteration.Events.AlterationDeathStart, new object[0]);
			}
		}
		this.AlterationController.NotifyEvent(Alteration.Events.UnitDead, new object[0]);
		this.OnUnitDie();
		this.Dead = true;
		this.isPerformingDeathSequence = false;
		IEventService eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventWorldBattleUnitPerformDeath(this.Unit, killerUnit));
	}

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.finiteStateMachine.PostStateChange(type, parameters);
	}

	/// <summary>
	/// Pawns are told first; then effect durations count down and targets are cleared. A unit that
	/// still has no health but never finished dying is killed here without a killer.
	/// </summary>
	public void RoundEnd()
	{
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.RoundEnd, new object[0]);
		}
		for (int i = 0; i < base.WorldPawns.Length; i++)
		{
			base.WorldPawns[i].RoundEnd();
		}
		this.UpdateActiveBattleEffectInstructions();
		this.ClearAvailableTargets();
		if (this.EncounterUnit.GetPropertyValue(SimulationProperties.Health) <= 0f && !this.Dead)
		{
			this.PerformDeath(null);
		}
	}

	/// <summary>
	/// Resets all per-round state. If deployment is still running, the remaining queue is drained
	/// first and only pending property-change events are executed, so deployment stat changes are
	/// not lost when the queue is cleared below.
	/// </summary>
	public void RoundStart()
	{
		this.UnitReport = null;
		this.IsActive = true;
		this.RoundActionsFinished = false;
		if (this.isPerformingDeployment)
		{
			while (this.worldBattleEventQueue.Count != 0)
			{
				WorldBattleEvent<WorldBattleUnit> worldBattleEvent = this.worldBattleEventQueue.Dequeue();
				if (worldBattleEvent.NeedExecution && worldBattleEvent is WorldBattleEventSimulationPropertyChange)
				{
					((WorldBattleEventSimulationPropertyChange)worldBattleEvent).Execute();
				}
			}
			this.DeploymentEnd();
		}
		this.worldBattleEventQueue.Clear();
		this.CurrentRunningEvent = null;
		this.MainStatesDoneThisRoundCount = 0;
		this.MainStatesToPlayThisRoundCount = 0;
		// Listeners for both finish events are dropped here, so each round's subscribers see only
		// that round's signals.
		this.AllWorldBattleUnitActionsFinished = null;
		this.BattleUnitActionsFinished = null;
		this.hitHasJustBeenReceived = false;
		this.runningBattleVisualEffectsCount = 0;
		this.currentTargetersCount = 0;
		this.isSelectedAsTarget = false;
		// IsPlayingHisTurn is cleared before SetTarget(null), so TargetChanged is raised but the
		// old target's targeter count is left alone; each unit resets its own count above.
		this.IsPlayingHisTurn = false;
		this.CanShowItsTarget = true;
		this.TargetCurrent = null;
		this.SetTarget(null);
		this.ReachablePositions = null;
		// These lists are created by Ignite, so RoundStart must not run before Ignite has
		// finished.
		this.pendingSimulationInstructions.Clear();
		this.LinkedContenderActionID = -1;
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.RoundStart, new object[0]);
		}
		for (int i = 0; i < base.WorldPawns.Length; i++)
		{
			base.WorldPawns[i].RoundStart();
		}
		this.damageTaken.Clear();
		this.HitInformationGiven.Clear();
		this.AlterationController.NotifyEvent(Alteration.Events.HideUnitTargeting, new object[0]);
	}

	public void SetActiveForDeployment()
	{
		this.IsActive = true;
	}

	/// <summary>
	/// Reference-counted: the targeted effect is shown only on the change from zero to one
	/// targeter.
	/// </summary>
	public void StartBeingTargeted()
	{
		this.currentTargetersCount++;
		if (this.currentTargetersCount == 1 && !this.isSelectedAsTarget)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxTargeted, new object[]
			{
				true
			});
			this.isSelectedAsTarget = true;
		}
	}

	/// <summary>
	/// Calls made with no targeters are ignored; the effect is hidden when the count falls back to
	/// zero.
	/// </summary>
	public void StopBeingTargeted()
	{
		bool isTargeted = this.currentTargetersCount > 0;
		if (isTargeted)
		{
			this.currentTargetersCount--;
			if (this.currentTargetersCount < 0)
			{
				this.currentTargetersCount = 0;
			}
			if (this.currentTargetersCount <= 0 && this.isSelectedAsTarget)
			{
				this.AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxTargeted, new object[]
				{
					false
				});
				this.isSelectedAsTarget = false;
			}
		}
	}

	/// <summary>
	/// Starts the phase that Update ends with TargetingPhaseEnd once the event queue is empty. Hits
	/// and pending instructions from earlier are discarded.
	/// </summary>
	public void TargetingPhaseStart()
	{
		this.IsActive = true;
		this.ReachablePositions = null;
		this.isPerformingTargetingPhase = true;
		this.CanShowItsTarget = true;
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// With no active player controller or empire, the target stays showable; only a known,
		// different empire hides it.
		if (playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null && playerControllerRepositoryService.ActivePlayerController.Empire.Index != this.Unit.Garrison.Empire.Index)
		{
			this.CanShowItsTarget = false;
		}
		this.HitInformationGiven.Clear();
		this.pendingSimulationInstructions.Clear();
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.TargetingPhaseStart, new object[0]);
		}
	}

	public void DeploymentStart()
	{
		this.IsActive = true;
		this.isPerformingDeployment = true;
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.DeploymentStart, new object[0]);
		}
	}

	/// <summary>
	/// A coroutine that makes sure the alteration components this unit notifies exist, sets the
	/// speed scale before yielding to the base Ignite, then builds the per-unit state. If the base
	/// leaves Unit null, it logs and stops, leaving the component disabled.
	/// </summary>
	public IEnumerator Ignite(EncounterUnit encounterUnit, global::Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		if (base.GetComponent<Alteration_UnitTargeting>() == null)
		{
			base.gameObject.AddComponent<Alteration_UnitTargeting>();
		}
		if (base.GetComponent<Alteration_UnitStatusFx_Initiative>() == null)
		{
			base.gameObject.AddComponent<Alteration_UnitStatusFx_Initiative>();
		}
		if (base.GetComponent<Alteration_UnitStatusFx_Targeted>() == null)
		{
			base.gameObject.AddComponent<Alteration_UnitStatusFx_Targeted>();
		}
		if (base.GetComponent<Alteration_Projectile>() == null)
		{
			base.gameObject.AddComponent<Alteration_Projectile>();
		}
		if (base.GetComponent<Alteration_BattleVisualEffect>() == null)
		{
			base.gameObject.AddComponent<Alteration_BattleVisualEffect>();
		}
		if (base.GetComponent<Alteration_BattleVisualEffectAOE>() == null)
		{
			base.gameObject.AddComponent<Alteration_BattleVisualEffectAOE>();
		}
		this.SpeedScaleFactor = this.WorldEncounter.EncounterSpeedScaleFactor;
		yield return base.Ignite(encounterUnit.Unit, serviceProvider);
		if (this.Unit == null)
		{
			Diagnostics.LogError("Invalid null unit.");
			yield break;
		}
		this.immolateVfxControllers = new List<ImmolateVfxController>();
		this.finiteStateMachine = new FiniteStateMachine();
		// Idle is registered as the initial state and posted right away, so IsInAction is false at
		// start.
		this.finiteStateMachine.RegisterInitialState(new WorldBattleUnitState_Idle(this));
		this.finiteStateMachine.RegisterState(new WorldBattleUnitState_Wait(this));
		this.finiteStateMachine.RegisterState(new WorldBattleUnitState_Move(this));
		this.finiteStateMachine.RegisterState(new WorldBattleUnitState_Attack(this));
		this.finiteStateMachine.RegisterState(new WorldBattleUnitState_Defense(this));
		if (this.finiteStateMachine.InitialStateType != null)
		{
			this.finiteStateMachine.PostStateChange(this.finiteStateMachine.InitialStateType, new object[0]);
		}
		this.HitInformationGiven = new List<WorldBattleUnit.IHitInformation>();
		this.EncounterUnit = encounterUnit;
		this.EncounterUnit.WorldPosition = this.WorldPosition;
		this.CursorTarget = base.GetComponent<WorldBattleUnitCursorTarget>();
		if (this.CursorTarget == null)
		{
			this.CursorTarget = base.gameObject.AddComponent<WorldBattleUnitCursorTarget>();
		}
		this.CursorTarget.HighlightChanged += this.CursorTarget_HighlightChanged;
		this.CursorTarget.SelectionChanged += this.CursorTarget_SelectionChanged;
		// An instant sync places the pawns to match the starting health without dying animations.
		this.KillOrResurrectPawns(true);
		this.PositionUpdated();
		this.pendingSimulationInstructions = new List<IReportSimulationInstruction>();
		this.InitializeGUI();
		this.IsActive = true;
		this.EncounterUnit.TargetingIntentionChanged += this.EncounterUnit_TargetingIntentionChanged;
		this.EncounterUnit.SimulationPropertyChanged += this.EncounterUnit_SimulationPropertyChanged;
		this.EncounterUnit.BattleTargetingStrategyChange += this.EncounterUnit_BattleTargetingStrategyChange;
		this.AvailableTargets = new List<UnitAvailableTarget>();
		this.ActiveBattleEffectInstructions = new List<BattleEffectUpdateInstruction>();
		if (DepartmentOfTheInterior.CanImmolateUnits(this.EncounterUnit.Empire))
		{
			this.SetImmolatedVfxState(this.EncounterUnit.Unit.IsAlreadyImmolated());
		}
		// Re-enables the component that Awake disabled, so Update never runs on half-built state.
		base.enabled = true;
		yield break;
	}

	/// <summary>
	/// Applies hits timed for OnHit before raising AttackEnded, so listeners see the changes
	/// already applied.
	/// </summary>
	public void OnAttackEnd()
	{
		this.ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod.OnHit);
		if (this.AttackEnded != null)
		{
			this.AttackEnded(this, new WorldBattleUnitActionsFinishedEventArgs(this));
		}
	}

	public override void OnWorldPositionChange(WorldPosition worldPosition)
	{
		base.OnWorldPositionChange(worldPosition);
		this.PositionUpdated();
	}

	/// <summary>
	/// Records the old transform position, moves the unit, and then shifts the pawns by the same
	/// offset, so they keep their formation places relative to the unit. A defined orientation also
	/// rotates the formation.
	/// </summary>
	public void MoveTo(WorldPosition worldPosition, WorldOrientation worldOrientation)
	{
		Vector3 position = base.transform.position;
		this.OnWorldPositionChange(worldPosition);
		if (worldOrientation != WorldOrientation.Undefined)
		{
			this.WorldOrientation = worldOrientation;
			this.WorldFormation = this.WorldFormation.Rotate(worldOrientation);
		}
		Vector3 diffPosition = base.transform.position - position;
		this.AlterationController.NotifyEvent(Alteration.Events.UnitPositionChanged, new object[]
		{
			diffPosition
		});
		base.TranslatePawns(diffPosition);
	}

	/// <summary>
	/// Raised before the old target's targeter count changes, with both the old and the new target.
	/// </summary>
	public void OnTargetChanged(WorldBattleUnit oldTarget, WorldBattleUnit newTarget)
	{
		if (this.TargetChanged != null)
		{
			this.TargetChanged(this, new WorldBattleUnitTargetChangedEventArgs(this, oldTarget, newTarget));
		}
	}

	/// <summary>
	/// Moves living pawns forward into front slots that no living pawn holds. For each empty front
	/// slot in index order, the nearest living non-front pawn (by squared distance from the slot to
	/// the pawn's local position) takes it. Only FormationIndex changes here. Returns true if any
	/// pawn was reassigned; it stops early when no candidates remain.
	/// </summary>
	public bool FillFormationFrontPositions(WorldFormation formation)
	{
		bool result = false;
		List<int> frontIndexes = new List<int>();
		for (int positionIndex = 0; positionIndex < formation.WorldFormationPositions.Length; positionIndex++)
		{
			if (formation.WorldFormationPositions[positionIndex].IsFront)
			{
				bool isOccupied = false;
				for (int pawnIndex = 0; pawnIndex < base.WorldPawns.Length; pawnIndex++)
				{
					if (base.WorldPawns[pawnIndex].FormationIndex == positionIndex && base.WorldPawns[pawnIndex].IsAlive)
					{
						isOccupied = true;
						break;
					}
				}
				if (!isOccupied)
				{
					frontIndexes.Add(positionIndex);
				}
			}
		}
		List<WorldBattlePawn> pawnList = new List<WorldBattlePawn>(base.WorldPawns);
		// Candidates exclude dead pawns and pawns already in a front slot.
		pawnList.RemoveAll((WorldBattlePawn match) => !match.IsAlive || formation.WorldFormationPositions[match.FormationIndex].IsFront);
		for (int index = 0; index < frontIndexes.Count; index++)
		{
			WorldBattlePawn worldBattlePawn = null;
			float squareDistance = float.MaxValue;
			// ForEach runs synchronously, so the closure over index and the captured best-match
			// variables are read at the right time.
			pawnList.ForEach(delegate(WorldBattlePawn match)
			{
				float distance = Vector3.SqrMagnitude((Vector3)formation.WorldFormationPositions[frontIndexes[index]] - match.transform.localPosition);
				if (distance < squareDistance)
				{
					worldBattlePawn = match;
					squareDistance = distance;
				}
			});
			if (worldBattlePawn != null)
			{
				worldBattlePawn.FormationIndex = frontIndexes[index];
				pawnList.Remove(worldBattlePawn);
				result = true;
			}
			else
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Only a real change raises TargetChanged; targeter counts on the old and new target move only
	/// while this unit is playing its turn.
	/// </summary>
	public void SetTarget(WorldBattleUnit target)
	{
		if (target != this.TargetTheorical)
		{
			this.OnTargetChanged(this.TargetTheorical, target);
			if (this.TargetTheorical != null && this.IsPlayingHisTurn)
			{
				this.TargetTheorical.StopBeingTargeted();
			}
			this.TargetTheorical = target;
			if (this.TargetTheorical != null && this.IsPlayingHisTurn)
			{
				this.TargetTheorical.StartBeingTargeted();
			}
		}
	}

	/// <summary>
	/// Puts the unit back on the board: the simulation spawn, placement, collider, socle and pawn
	/// spawn animations.
	/// </summary>
	public void Spawn(WorldPosition spawnPosition)
	{
		this.EncounterUnit.SpawnUnit(spawnPosition);
		this.WorldPosition = spawnPosition;
		this.PositionUpdated();
		base.GetComponent<Collider>().enabled = true;
		this.ShowSocle();
		if (base.WorldPawns != null)
		{
			for (int i = 0; i < base.WorldPawns.Length; i++)
			{
				base.WorldPawns[i].PerformSpawn();
			}
		}
	}

	/// <summary>
	/// Running visual effects are counted; while the count is above zero, Update holds back both
	/// finish events.
	/// </summary>
	public void StartBattleVisualEffect()
	{
		this.runningBattleVisualEffectsCount++;
	}

	public void EndBattleVisualEffect()
	{
		this.runningBattleVisualEffectsCount--;
	}

	/// <summary>
	/// Unhooks the EncounterUnit handlers before dropping the reference and clears the lists.
	/// </summary>
	public override void Release()
	{
		base.Release();
		if (this.finiteStateMachine != null)
		{
			this.finiteStateMachine.Clear();
		}
		if (this.EncounterUnit != null)
		{
			this.EncounterUnit.TargetingIntentionChanged -= this.EncounterUnit_TargetingIntentionChanged;
			this.EncounterUnit.SimulationPropertyChanged -= this.EncounterUnit_SimulationPropertyChanged;
			this.EncounterUnit.BattleTargetingStrategyChange -= this.EncounterUnit_BattleTargetingStrategyChange;
		}
		this.EncounterUnit = null;
		this.WorldEncounter = null;
		this.ClearAvailableTargets();
		if (this.ActiveBattleEffectInstructions != null)
		{
			this.ActiveBattleEffectInstructions.Clear();
		}
		if (this.HitInformationGiven != null)
		{
			this.HitInformationGiven.Clear();
		}
		if (this.pendingSimulationInstructions != null)
		{
			this.pendingSimulationInstructions.Clear();
		}
		if (this.immolateVfxControllers != null)
		{
			this.immolateVfxControllers.Clear();
		}
	}

	/// <summary>
	/// The socle uses the faction color at half alpha; an existing socle is recolored right away.
	/// </summary>
	public override void SetupFactionColor()
	{
		base.SetupFactionColor();
		this.guiColor = this.FactionColor;
		this.guiColor.a = 0.5f;
		if (this.socle != null)
		{
			this.socle.GetComponent<Renderer>().material.color = this.guiColor;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Kept disabled until Ignite finishes.
		base.enabled = false;
	}

	protected void OnUnitReadyToDie()
	{
		this.isPerformingDeathSequence = true;
		if (this.UnitDyingIsOver != null)
		{
			this.UnitDyingIsOver(this, new WorldBattleUnitDieEventArgs(this));
		}
	}

	protected void OnUnitDie()
	{
		if (this.WorldBattleUnitWantToDie != null)
		{
			this.WorldBattleUnitWantToDie(this, new WorldBattleUnitDieEventArgs(this));
		}
	}

	protected void OnUnitRevive()
	{
		base.GetComponent<Collider>().enabled = true;
		this.ShowSocle();
		this.Dead = false;
		this.AlterationController.NotifyEvent(Alteration.Events.UnitRevived, new object[0]);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (base.GlobalPositionningService != null)
		{
			base.transform.position = base.GlobalPositionningService.Get3DPosition(this.WorldPosition);
		}
		WorldPawnFadeIn worldPawnFadeIn = base.GetComponent<WorldPawnFadeIn>();
		if (worldPawnFadeIn == null)
		{
			worldPawnFadeIn = base.gameObject.AddComponent<WorldPawnFadeIn>();
		}
	}

	/// <summary>
	/// The order is: run events; if the queue is empty, end deployment or targeting and possibly
	/// signal all events finished; then check main-actions-finished before the state machine steps;
	/// then sync pawns after hits, which waits while pawns cannot be interrupted; then fade the
	/// highlight.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (!this.EventUpdate())
		{
			if (this.isPerformingDeployment)
			{
				this.DeploymentEnd();
			}
			else if (this.isPerformingTargetingPhase)
			{
				this.TargetingPhaseEnd();
			}
			// Raised only when the unit is idle and no visual effect is running;
			// OnAllEventsFinished fires once because it clears IsActive.
			if (!this.IsInAction && !this.HasRunningBattleVisualEffects)
			{
				this.OnAllEventsFinished();
			}
		}
		if (this.finiteStateMachine != null)
		{
			if (!this.IsInAction && this.HasPlayedMainStates && !this.HasRunningBattleVisualEffects)
			{
				this.OnMainActionsFinished();
			}
			this.finiteStateMachine.Update();
		}
		if (this.hitHasJustBeenReceived && this.PawnsCanBeInterrupted)
		{
			this.KillOrResurrectPawns(false);
			this.hitHasJustBeenReceived = false;
		}
		this.OnGuiPartUpdate();
	}

	/// <summary>
	/// Merges an instruction into the pending list; it returns false for anything other than
	/// property or descriptor changes. A property change for the same unit and property overwrites
	/// the earlier value in place. A descriptor change that is the opposite of a pending one for
	/// the same unit and descriptor removes both. Example: a pending Add of a descriptor, then a
	/// Remove of it, leaves neither. A cancellation still returns true.
	/// </summary>
	private bool AddPendingSimulationInstruction(IReportInstruction instructionToAdd)
	{
		if (!(instructionToAdd is IReportSimulationInstruction))
		{
			return false;
		}
		if (instructionToAdd is SimulationPropertyChangeInstruction)
		{
			SimulationPropertyChangeInstruction simulationPropertyChangeInstruction = instructionToAdd as SimulationPropertyChangeInstruction;
			SimulationPropertyChangeInstruction matchingInstruction = null;
			for (int i = 0; i < this.pendingSimulationInstructions.Count; i++)
			{
				if (this.pendingSimulationInstructions[i] is SimulationPropertyChangeInstruction)
				{
					SimulationPropertyChangeInstruction pendingInstruction = this.pendingSimulationInstructions[i] as SimulationPropertyChangeInstruction;
					if (pendingInstruction.UnitGUID == simulationPropertyChangeInstruction.UnitGUID && pendingInstruction.PropertyName == simulationPropertyChangeInstruction.PropertyName)
					{
						matchingInstruction = pendingInstruction;
						break;
					}
				}
			}
			if (matchingInstruction != null)
			{
				matchingInstruction.Value = simulationPropertyChangeInstruction.Value;
			}
			else
			{
				this.pendingSimulationInstructions.Add(simulationPropertyChangeInstruction);
			}
			return true;
		}
		else
		{
			if (!(instructionToAdd is SimulationDescriptorChangeInstruction))
			{
				return false;
			}
			SimulationDescriptorChangeInstruction simulationDescriptorChangeInstruction = instructionToAdd as SimulationDescriptorChangeInstruction;
			SimulationDescriptorChangeInstruction opposingInstruction = null;
			for (int j = 0; j < this.pendingSimulationInstructions.Count; j++)
			{
				if (this.pendingSimulationInstructions[j] is SimulationDescriptorChangeInstruction)
				{
					SimulationDescriptorChangeInstruction pendingInstruction = this.pendingSimulationInstructions[j] as SimulationDescriptorChangeInstruction;
					if (pendingInstruction.UnitGUID == simulationDescriptorChangeInstruction.UnitGUID && pendingInstruction.DescriptorReference.Name == simulationDescriptorChangeInstruction.DescriptorReference.Name && pendingInstruction.InstructionAction != simulationDescriptorChangeInstruction.InstructionAction)
					{
						opposingInstruction = pendingInstruction;
						break;
					}
				}
			}
			if (opposingInstruction != null)
			{
				this.pendingSimulationInstructions.Remove(opposingInstruction);
			}
			else
			{
				this.pendingSimulationInstructions.Add(simulationDescriptorChangeInstruction);
			}
			return true;
		}
	}

	/// <summary>
	/// Each instruction goes to the unit its GUID names, which may be another unit in the
	/// encounter; the list is cleared once all are applied.
	/// </summary>
	private void ApplyPendingSimulationInstructions()
	{
		for (int i = 0; i < this.pendingSimulationInstructions.Count; i++)
		{
			IReportSimulationInstruction reportSimulationInstruction = this.pendingSimulationInstructions[i];
			if (reportSimulationInstruction != null)
			{
				WorldBattleUnit worldBattleUnit = this;
				if (worldBattleUnit.Unit.GUID != reportSimulationInstruction.UnitGUID)
				{
					worldBattleUnit = this.WorldEncounter.GetWorldBattleUnitByGUID(reportSimulationInstruction.UnitGUID);
				}
				if (reportSimulationInstruction is SimulationPropertyChangeInstruction)
				{
					worldBattleUnit.ApplySimulationPropertyChangeInstruction(reportSimulationInstruction as SimulationPropertyChangeInstruction);
				}
				else if (reportSimulationInstruction is SimulationDescriptorChangeInstruction)
				{
					worldBattleUnit.ApplySimulationDescriptorChangeInstruction(reportSimulationInstruction as SimulationDescriptorChangeInstruction);
				}
			}
		}
		this.pendingSimulationInstructions.Clear();
	}

	private void CursorTarget_HighlightChanged(object sender, CursorTargetEventArgs e)
	{
		this.OnCusorTargetStateChange(this.CursorTarget);
	}

	/// <summary>
	/// Selecting shows target feedback, the reachable-position ghost and the director's activation
	/// start, and fades the other living, placed units of the same group to 0.4 alpha; deselecting
	/// reverses this and restores alpha 1.
	/// </summary>
	private void CursorTarget_SelectionChanged(object sender, CursorTargetEventArgs e)
	{
		this.OnCusorTargetStateChange(this.CursorTarget);
		if (this.AvailableOpportunityTargets != null)
		{
			this.DisplayAvailableOpportunityTargetsFeedback(this.AvailableOpportunityTargets, this.CursorTarget.Selected);
		}
		else
		{
			this.DisplayAvailableTargetsFeedback(this.CursorTarget.Selected);
		}
		float alpha = 1f;
		if (this.CursorTarget.Selected)
		{
			this.WorldEncounter.GenerateBattleUnitReachablePositionsZoneGhost(this);
			alpha = 0.4f;
			this.WorldEncounter.WorldBattleDirector.OnUnitActivationStart(this, true);
		}
		else
		{
			this.WorldEncounter.ClearBattleUnitReachablePositionsZoneGhostIFN(false);
			this.WorldEncounter.WorldBattleDirector.OnUnitActivationEnd(this, true);
		}
		for (int i = 0; i < this.WorldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.WorldEncounter.WorldContenders[i];
			if (worldContender.Contender.Group == this.EncounterUnit.Contender.Group)
			{
				for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
				{
					WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits[j];
					if (!(worldBattleUnit == this))
					{
						if (!worldBattleUnit.Dead)
						{
							if (worldBattleUnit.WorldPosition.IsValid)
							{
								worldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.UnitTargetingFade, new object[]
								{
									alpha
								});
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sends each available target its show or hide state, its accessibility type and whether it is
	/// in this unit's group. Targets whose GUID does not resolve are skipped.
	/// </summary>
	private void DisplayAvailableTargetsFeedback(bool display)
	{
		if (this.AreAvailableTargetsDisplayed == display)
		{
			return;
		}
		for (int i = 0; i < this.AvailableTargets.Count; i++)
		{
			WorldBattleUnit worldBattleUnitByGUID = this.WorldEncounter.GetWorldBattleUnitByGUID(this.AvailableTargets[i].TargetGUID);
			if (!(worldBattleUnitByGUID == null))
			{
				worldBattleUnitByGUID.AlterationController.NotifyEvent(Alteration.Events.UnitPotentialTarget, new object[]
				{
					display,
					this.AvailableTargets[i].AccessibilityType,
					this.EncounterUnit.Contender.Group == worldBattleUnitByGUID.EncounterUnit.Contender.Group
				});
			}
		}
		this.AreAvailableTargetsDisplayed = display;
	}

	/// <summary>
	/// Unlike the standard feedback, it has no displayed-state guard, so callers decide when to
	/// show or hide.
	/// </summary>
	private void DisplayAvailableOpportunityTargetsFeedback(List<GameEntityGUID> availableOpportunityTargets, bool display)
	{
		if (availableOpportunityTargets != null)
		{
			for (int i = 0; i < availableOpportunityTargets.Count; i++)
			{
				WorldBattleUnit worldBattleUnitByGUID = this.WorldEncounter.GetWorldBattleUnitByGUID(availableOpportunityTargets[i]);
				if (!(worldBattleUnitByGUID == null))
				{
					worldBattleUnitByGUID.AlterationController.NotifyEvent(Alteration.Events.UnitPotentialOpportunityTarget, new object[]
					{
						display,
						this.EncounterUnit.Contender.Group == worldBattleUnitByGUID.EncounterUnit.Contender.Group
					});
				}
			}
		}
	}

	private void DeploymentEnd()
	{
		this.isPerformingDeployment = false;
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.DeploymentEnd, new object[0]);
		}
	}

	private void TargetingPhaseEnd()
	{
		this.isPerformingTargetingPhase = false;
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.TargetingPhaseEnd, new object[0]);
		}
	}

	/// <summary>
	/// Slots are assumed to be numbered 0 to pawn count minus one. Example: 4 pawns with living
	/// pawns in slots 0 and 2 leaves [1, 3].
	/// </summary>
	private List<int> GetFreeFormationIndices()
	{
		List<int> freeIndices = new List<int>(base.WorldPawns.Length);
		for (int i = 0; i < base.WorldPawns.Length; i++)
		{
			freeIndices.Add(i);
		}
		for (int j = 0; j < base.WorldPawns.Length; j++)
		{
			if (base.WorldPawns[j].IsAlive)
			{
				freeIndices.Remove(base.WorldPawns[j].FormationIndex);
			}
		}
		return freeIndices;
	}

	/// <summary>
	/// Fires at most once per round; RoundStart clears RoundActionsFinished.
	/// </summary>
	private void OnMainActionsFinished()
	{
		if (this.RoundActionsFinished)
		{
			return;
		}
		if (this.BattleUnitActionsFinished != null)
		{
			this.BattleUnitActionsFinished(this, new WorldBattleUnitActionsFinishedEventArgs(this));
		}
		this.RoundActionsFinished = true;
	}

	/// <summary>
	/// Also clears IsActive, which stops EventUpdate from starting new events until a phase or
	/// round start sets it again.
	/// </summary>
	private void OnAllEventsFinished()
	{
		if (!this.IsActive)
		{
			return;
		}
		if (this.AllWorldBattleUnitActionsFinished != null)
		{
			this.AllWorldBattleUnitActionsFinished(this, new WorldBattleUnitActionsFinishedEventArgs(this));
		}
		this.IsActive = false;
	}

	/// <summary>
	/// Front-row pawns die first: the sort puts pawns whose slot IsFront is true before the rest.
	/// Instant kills skip the animation delay. Every pawn still alive afterwards gets a hit
	/// reaction, even when none died.
	/// </summary>
	private void KillPawns(int pawnsToKillCount, bool instantKill = false)
	{
		if (pawnsToKillCount > 0)
		{
			List<WorldBattlePawn> livingPawns = new List<WorldBattlePawn>(base.WorldPawns.Length);
			for (int i = 0; i < base.WorldPawns.Length; i++)
			{
				if (base.WorldPawns[i].IsAlive)
				{
					livingPawns.Add(base.WorldPawns[i]);
				}
			}
			livingPawns.Sort((WorldBattlePawn left, WorldBattlePawn right) => this.WorldFormation.WorldFormationPositions[right.FormationIndex].IsFront.CompareTo(this.WorldFormation.WorldFormationPositions[left.FormationIndex].IsFront));
			// The count is capped at the living pawns, so numberOfDeadPawns never exceeds what
			// actually died.
			pawnsToKillCount = Mathf.Min(pawnsToKillCount, livingPawns.Count);
			for (int j = 0; j < pawnsToKillCount; j++)
			{
				WorldBattlePawn worldBattlePawn = livingPawns[j];
				if (instantKill)
				{
					worldBattlePawn.AnimatorConstraint.Death = true;
					worldBattlePawn.PerformDeath(true);
				}
				else
				{
					float time = j * UnityEngine.Random.Range(0.05f, 0.1f);
					WorldBattleEventPawnTriggerFlags dyingEvent = new WorldBattleEventPawnTriggerFlags(worldBattlePawn, WorldPawnAnimatorConstraint.PawnTriggerFlags.Dying, time);
					worldBattlePawn.Enqueue(dyingEvent);
					worldBattlePawn.AnimatorConstraint.Death = true;
					worldBattlePawn.AlterationController.NotifyEvent(Alteration.Events.AlterationDeathStart, new object[0]);
				}
			}
			this.numberOfDeadPawns += pawnsToKillCount;
		}
		for (int k = 0; k < base.WorldPawns.Length; k++)
		{
			if (base.WorldPawns[k].IsAlive)
			{
				base.WorldPawns[k].AnimatorConstraint.Hit = true;
			}
		}
	}

	/// <summary>
	/// Reparents the unit under the world patch at its position and places it there; an invalid
	/// position hides the whole GameObject.
	/// </summary>
	private void PositionUpdated()
	{
		if (this.WorldPosition.IsValid)
		{
			global::WorldPatch worldPatch = base.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
			base.transform.parent = worldPatch.transform;
			Vector3 position = base.GlobalPositionningService.Get3DPosition(this.WorldPosition);
			base.transform.position = position;
			base.gameObject.SetActive(true);
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs only while selected. It hides the feedback for the current list and shows it for the
	/// new one; the caller assigns the new list afterwards, so the old one is still available to
	/// hide.
	/// </summary>
	private void RefreshAvailableOpportunityTargetsFeedback(List<GameEntityGUID> newAvailableOpportunityTargets)
	{
		if (!this.CursorTarget.Selected)
		{
			return;
		}
		if (this.AvailableOpportunityTargets != null)
		{
			this.DisplayAvailableOpportunityTargetsFeedback(this.AvailableOpportunityTargets, false);
		}
		else
		{
			this.DisplayAvailableTargetsFeedback(false);
		}
		if (newAvailableOpportunityTargets != null)
		{
			this.DisplayAvailableOpportunityTargetsFeedback(newAvailableOpportunityTargets, true);
			return;
		}
		this.DisplayAvailableTargetsFeedback(true);
	}

	/// <summary>
	/// Dead pawns are those with the animator death flag. Inactive GameObjects sort before active
	/// ones and are revived first, each into the lowest free formation slot, at that slot's
	/// position.
	/// </summary>
	private void ResurrectPawns(int pawnsToResurrectCount)
	{
		if (pawnsToResurrectCount > 0)
		{
			List<WorldBattlePawn> deadPawns = new List<WorldBattlePawn>(base.WorldPawns.Length);
			for (int i = 0; i < base.WorldPawns.Length; i++)
			{
				if (base.WorldPawns[i].AnimatorConstraint.Death)
				{
					deadPawns.Add(base.WorldPawns[i]);
				}
			}
			deadPawns.Sort((WorldBattlePawn left, WorldBattlePawn right) => left.gameObject.activeSelf.CompareTo(right.gameObject.activeSelf));
			pawnsToResurrectCount = Mathf.Min(pawnsToResurrectCount, deadPawns.Count);
			List<int> freeFormationIndices = this.GetFreeFormationIndices();
			Diagnostics.Assert(freeFormationIndices.Count >= pawnsToResurrectCount);
			for (int j = 0; j < pawnsToResurrectCount; j++)
			{
				WorldBattlePawn worldBattlePawn = deadPawns[j];
				worldBattlePawn.PerformResurrection(freeFormationIndices[0], (Vector3)this.WorldFormation.WorldFormationPositions[freeFormationIndices[0]]);
				freeFormationIndices.RemoveAt(0);
			}
			this.numberOfDeadPawns -= pawnsToResurrectCount;
		}
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not skip entries. An effect with RemainingRound 1 becomes 0
	/// and is removed; one with 3 becomes 2 and stays. The count is written into the shared
	/// instruction object.
	/// </summary>
	private void UpdateActiveBattleEffectInstructions()
	{
		for (int i = this.ActiveBattleEffectInstructions.Count - 1; i >= 0; i--)
		{
			BattleEffectUpdateInstruction battleEffectUpdateInstruction = this.ActiveBattleEffectInstructions[i];
			int remainingRound = battleEffectUpdateInstruction.RemainingRound - 1;
			battleEffectUpdateInstruction.RemainingRound = remainingRound;
			if (remainingRound <= 0)
			{
				this.ActiveBattleEffectInstructions.RemoveAt(i);
			}
		}
	}

	private void EncounterUnit_BattleTargetingStrategyChange(object sender, BattleTargetingStrategyChangeEventArgs args)
	{
		this.AlterationController.NotifyEvent(Alteration.Events.UnitStrategyChanged, new object[]
		{
			args.OldStrategy,
			args.NewStrategy
		});
	}

	/// <summary>
	/// Feedback is refreshed before AvailableOpportunityTargets is replaced, so the old list is
	/// hidden first. The intention's target GUID is resolved recursively; no intention or an
	/// invalid GUID clears the target.
	/// </summary>
	private void EncounterUnit_TargetingIntentionChanged(object sender, EncounterUnitTargetingIntentionChangedEventArgs args)
	{
		this.AlterationController.NotifyEvent(Alteration.Events.UnitTargetingChanged, new object[]
		{
			args.TargetingIntention
		});
		this.RefreshAvailableOpportunityTargetsFeedback(args.AvailableOpportunityTargets);
		this.AvailableOpportunityTargets = args.AvailableOpportunityTargets;
		if (args.TargetingIntention != null)
		{
			GameEntityGUID targetUnitGUIDRecursive = args.TargetingIntention.GetTargetUnitGUIDRecursive();
			if (targetUnitGUIDRecursive.IsValid)
			{
				this.SetTarget(this.WorldEncounter.GetWorldBattleUnitByGUID(targetUnitGUIDRecursive));
			}
			else
			{
				this.SetTarget(null);
			}
		}
		else
		{
			this.SetTarget(null);
		}
	}

	private void EncounterUnit_SimulationPropertyChanged(object sender, EncounterUnitPropertyChangedEventArgs args)
	{
		this.AlterationController.NotifyEvent(Alteration.Events.AlterationUnitStatChange, new object[]
		{
			args.PropertyName,
			args.DiffValue,
			args.NewValue,
			args.Critical
		});
	}

	/// <summary>
	/// When empty, the list is filled once from active child controllers only, since inactive ones
	/// are excluded by the false argument.
	/// </summary>
	private void SetImmolatedVfxState(bool active)
	{
		if (this.immolateVfxControllers.Count == 0)
		{
			this.immolateVfxControllers = base.GetComponentsInChildren<ImmolateVfxController>(false).ToList<ImmolateVfxController>();
		}
		if (this.immolateVfxControllers.Count > 0)
		{
			for (int i = 0; i < this.immolateVfxControllers.Count; i++)
			{
				this.immolateVfxControllers[i].isImmolated = active;
			}
		}
	}

	/// <summary>
	/// One effect instruction from an attacker to a target. Its simulation changes are queued on
	/// the launcher's pending list when applied.
	/// </summary>
	public class HitInformation : WorldBattleUnit.IHitInformation
	{
		public HitInformation(WorldBattleUnit attacker, WorldBattleUnit target, BattleEffectUpdateInstruction battleEffectInstruction)
		{
			this.HasBeenApplied = false;
			this.TargetUnit = target;
			this.AttackerUnit = attacker;
			this.BattleEffectInstruction = battleEffectInstruction;
			Diagnostics.Assert(this.BattleEffectInstruction != null);
		}

		public BattleEffect.BattleEffectRealizationApplicationMethod ApplicationMethod
		{
			get
			{
				return this.BattleEffectInstruction.RealizationApplicationMethod;
			}
		}

		public string ApplicationData
		{
			get
			{
				return this.BattleEffectInstruction.RealizationApplicationData;
			}
		}

		public bool ApplicationIgnoreTarget
		{
			get
			{
				return this.BattleEffectInstruction.RealizationApplicationIgnoreTarget;
			}
		}

		public WorldBattleUnit TargetUnit
		{
			get;
			private set;
		}

		public WorldBattleUnit AttackerUnit
		{
			get;
			private set;
		}

		public BattleEffectUpdateInstruction BattleEffectInstruction
		{
			get;
			private set;
		}

		public bool Critical
		{
			get
			{
				return this.BattleEffectInstruction != null && this.BattleEffectInstruction.Critical;
			}
		}

		public bool HasBeenApplied
		{
			get;
			set;
		}

		/// <summary>
		/// Marked applied first so later passes skip it. Report instructions go to the launcher's
		/// pending list, and the return value counts the accepted ones so the caller knows whether
		/// to flush. The target then receives the hit.
		/// </summary>
		public int ApplyHit(WorldBattleUnit launcher)
		{
			this.HasBeenApplied = true;
			int addedInstructionCount = 0;
			if (this.BattleEffectInstruction != null)
			{
				for (int i = 0; i < this.BattleEffectInstruction.ReportInstructions.Count; i++)
				{
					if (launcher.AddPendingSimulationInstruction(this.BattleEffectInstruction.ReportInstructions[i]))
					{
						addedInstructionCount++;
					}
				}
			}
			this.TargetUnit.ReceiveHit(this);
			return addedInstructionCount;
		}

		public bool IsCompatibleWithTarget(WorldBattleUnit target)
		{
			// Hits flagged to ignore their target match any unit; others match only their own
			// target.
			return this.ApplicationIgnoreTarget || target == this.TargetUnit;
		}

		public override string ToString()
		{
			return string.Format("Hit: {0} on {1}", this.BattleEffectInstruction.BattleEffectName, this.TargetUnit.Unit.Name);
		}
	}

	/// <summary>
	/// Groups per-target hits for an area action. Its own ApplyHit only hands itself to the AOE
	/// visual alteration and returns 0, so the target lists are applied from there through the
	/// lookup methods.
	/// </summary>
	public class HitInformationAOE : WorldBattleUnit.IHitInformation
	{
		public HitInformationAOE(WorldBattleUnit attacker, BattleActionAOEInstruction battleActionAOEInstruction)
		{
			this.AttackerUnit = attacker;
			this.AOEInstruction = battleActionAOEInstruction;
			Diagnostics.Assert(this.AOEInstruction != null);
		}

		public BattleEffect.BattleEffectRealizationApplicationMethod ApplicationMethod
		{
			get
			{
				return this.AOEInstruction.RealizationApplicationMethod;
			}
		}

		public string ApplicationData
		{
			get
			{
				return this.AOEInstruction.RealizationApplicationData;
			}
		}

		public WorldBattleUnit AttackerUnit
		{
			get;
			private set;
		}

		public BattleActionAOEInstruction AOEInstruction
		{
			get;
			private set;
		}

		public bool HasBeenApplied
		{
			get;
			set;
		}

		public void AddHitInformation(WorldBattleUnit unit, WorldBattleUnit.HitInformation hitInformation)
		{
			List<WorldBattleUnit.HitInformation> hitInformations = null;
			if (!this.hitInformationByUnits.TryGetValue(unit, out hitInformations))
			{
				hitInformations = new List<WorldBattleUnit.HitInformation>();
				this.hitInformationByUnits.Add(unit, hitInformations);
			}
			hitInformations.Add(hitInformation);
		}

		/// <summary>
		/// Counts entries in the dictionary's enumeration order; an index out of range returns
		/// null.
		/// </summary>
		public WorldBattleUnit GetHitInformationTargetByIndex(int index)
		{
			if (index >= 0 && index < this.hitInformationByUnits.Keys.Count)
			{
				int currentIndex = 0;
				foreach (KeyValuePair<WorldBattleUnit, List<WorldBattleUnit.HitInformation>> keyValuePair in this.hitInformationByUnits)
				{
					if (currentIndex == index)
					{
						return keyValuePair.Key;
					}
					currentIndex++;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null for a unit that this area action did not hit.
		/// </summary>
		public List<WorldBattleUnit.HitInformation> GetHitInformationByUnit(WorldBattleUnit unit)
		{
			List<WorldBattleUnit.HitInformation> result = null;
			this.hitInformationByUnits.TryGetValue(unit, out result);
			return result;
		}

		public int ApplyHit(WorldBattleUnit launcher)
		{
			this.HasBeenApplied = true;
			launcher.AlterationController.NotifyEvent(Alteration.Events.AlterationBattleVisualEffectAOE, new object[]
			{
				this
			});
			return 0;
		}

		public bool IsCompatibleWithTarget(WorldBattleUnit target)
		{
			return true;
		}

		private Dictionary<WorldBattleUnit, List<WorldBattleUnit.HitInformation>> hitInformationByUnits = new Dictionary<WorldBattleUnit, List<WorldBattleUnit.HitInformation>>();
	}

	public class TakeDamage
	{
		public Color AttackerColor { get; set; }

		public float Damage { get; set; }

		public float ArmorReduction { get; set; }

		public bool Ranged { get; set; }

		public WorldOrientation WorldOrientation { get; set; }

		public WorldBattleUnit AttackerUnit { get; set; }
	}

	/// <summary>
	/// Lets HitInformationGiven hold single and AOE hits together, so the Apply methods filter them
	/// by method, data and target the same way.
	/// </summary>
	public interface IHitInformation
	{
		BattleEffect.BattleEffectRealizationApplicationMethod ApplicationMethod { get; }

		string ApplicationData { get; }

		WorldBattleUnit AttackerUnit { get; }

		bool HasBeenApplied { get; set; }

		int ApplyHit(WorldBattleUnit launcher);

		bool IsCompatibleWithTarget(WorldBattleUnit target);
	}
}
