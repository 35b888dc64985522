/*
 * Implements the base component for alterations: behaviours on a GameObject that its
 * AlterationController keeps in priority order and sends named events to, one alteration at a
 * time. Subclasses override HandleEvent to react to the event names collected in Events. Returning
 * Stop from HandleEvent keeps lower-priority alterations from seeing that event. After the
 * controller registers an alteration and sets its AlterationData and Priority, it calls
 * OnAlterationAdded. That method looks up the positioning, entity-mapping and fx services from the
 * current game and view, and caches the controller. OnDestroy releases those references.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Graphics.SimpleParticles;
using UnityEngine;

/// <summary>
/// Base class of all alterations. Framework for features.
/// </summary>
public class Alteration : Cyrotor.Unity.Framework.Behaviour
{
	#region Constants
	/// <summary>
	/// Reference values for Priority; the controller sorts higher numbers first, so an alteration
	/// at 1000 handles an event before one at 10.
	/// </summary>
	public const int HighestPriority = 1000;
	public const int HighPriority = 100;
	public const int LowPriority = 10;
	public const int LowestPriority = 0;
	#endregion
	/// <summary>
	/// Filled by OnAlterationAdded from the world view and the game; they stay null when no world
	/// view or game is active.
	/// </summary>
	protected IGlobalPositionningService positionService;
	protected IWorldPositionningService worldPositionningService;
	/// <summary>
	/// Object that receives an FxManager component when the current view supplies no fx service.
	/// </summary>
	protected GameObject fxManagerParent;

	/// <summary>
	/// Answer from HandleEvent: Pass lets the controller go on to the next alteration, and Stop
	/// ends delivery of that event.
	/// </summary>
	public enum Response
	{
		Pass,
		Stop
	}

	/// <summary>
	/// Compared with the class name the controller is asked to add or remove, so overrides return
	/// the database key of the alteration.
	/// </summary>
	public virtual Cyrotor.StaticString Name
	{
		get;
		private set;
	}

	/// <summary>
	/// Defaults to LowPriority in Awake; AddAlteration replaces it with the value from
	/// AlterationData when the database has an entry.
	/// </summary>
	public int Priority
	{
		get;
		set;
	}
	
	/// <summary>
	/// Null when the database has no entry for the alteration's name.
	/// </summary>
	public AlterationData AlterationData
	{
		get;
		internal set;
	}
	
	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService
	{
		get;
		set;
	}
	
	[Ancillary]
	protected IFxService FxService
	{
		get;
		set;
	}
	
	protected AlterationController AlterationController
	{
		get;
		set;
	}


	/// <summary>
	/// Event keys passed to NotifyEvent; HandleEvent implementations compare the incoming name
	/// against these.
	/// </summary>
	public static class Events
	{
		public static StaticString AlterationBattleVisualEffect = "Alteration_BattleVisualEffect";
		public static StaticString AlterationBattleVisualEffectAOE = "Alteration_BattleVisualEffectAOE";
		public static StaticString AlterationBattleVisualEffectAOEWait = "Alteration_BattleVisualEffectAOE_Wait";
		public static StaticString AlterationBattleVisualEffectAOEFx = "Alteration_BattleVisualEffectAOE_Fx";
		public static StaticString AlterationBattleVisualEffectAOEFxAttacker = "Alteration_BattleVisualEffectAOE_Fx_Attacker";
        public static StaticString AlterationDefaultFx = "Alteration_DefaultFx";
        public static StaticString AlterationDefaultFxAbsolutePos = "Alteration_DefaultFxAbsolutePos";
        public static StaticString AlterationFootStep = "Alteration_FootStep";
		public static StaticString AlterationUnitMove = "Alteration_UnitMove";
		public static StaticString AlterationStatusFeedback = "Alteration_StatusFeedback";
		public static StaticString AlterationHit = "Alteration_Hit";
		public static StaticString AlterationUnitStatChange = "Alteration_UnitStatChange";
		public static StaticString AlterationSwapPawnVisual = "Alteration_SwapPawnVisual";
		public static StaticString AlterationFadeOutPawnVisual = "Alteration_FadeOutPawnVisual";

        public static StaticString StopAllFx = "StopAllFx";

		public static StaticString DeploymentStart			= "DeploymentStart";
		public static StaticString DeploymentEnd			= "DeploymentEnd";
		public static StaticString TargetingPhaseStart		= "TargetingPhaseStart";
		public static StaticString TargetingPhaseEnd		= "TargetingPhaseEnd";
		public static StaticString RoundStart				= "RoundStart";
		public static StaticString RoundEnd					= "RoundEnd";
		public static StaticString AppearUponCreation		= "AppearUponCreation";
		public static StaticString BattleActionStart		= "BattleActionStart";
		public static StaticString BattleActionEnd          = "BattleActionEnd";
		public static StaticString BattleActionApplied		= "BattleActionApplied";
		public static StaticString ParseInstructionEnd		= "ParseInstructionEnd";
		public static StaticString AlterationDeathStart		= "Alteration_DeathStart";
		public static StaticString AlterationDeathEnd		= "Alteration_DeathEnd";
		public static StaticString AlterationProjectile     = "Alteration_Projectile";
		public static StaticString AlterationAttackEnd      = "Alteration_AttackEnd";
		public static StaticString DisplayUnitTargeting		= "DisplayUnitTargeting";
		public static StaticString HideUnitTargeting		= "HideUnitTargeting";
		public static StaticString UnitTargetingChanged		= "UnitTargetingChanged";
		public static StaticString UnitTargetingFade		= "UnitTargetingFade";
        public static StaticString UnitStrategyChanged   	= "UnitStrategyChanged";

        public static StaticString UnitDead                 = "UnitDead";

		public static StaticString UnitRevived              = "UnitRevived";

		public static StaticString UnitStatusFxInitiative   = "UnitStatusFxInitiative";
		public static StaticString UnitStatusFxTargeted     = "UnitStatusFxTargeted";
		public static StaticString UnitPositionChanged		= "UnitPositionChanged";

		public static StaticString BattleEnd				= "BattleEnd";
        public static StaticString LaunchProjectile         = "LaunchProjectile";
        public static StaticString ProjectileHit            = "ProjectileHit";

        public static StaticString UnitPotentialTarget      = "UnitPotentialTarget";
        public static StaticString UnitPotentialOpportunityTarget = "UnitPotentialOpportunityTarget";

		public static StaticString PawnAnimatorSpeedScaleChange = "PawnAnimatorSpeedScaleChange";
	}

	/// <summary>
	/// Default ignores every event and returns Pass, so an alteration without an override never
	/// blocks later alterations.
	/// </summary>
	public virtual Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		return Response.Pass;
	}


    /// <summary>
    /// Runs after the controller has set AlterationData and Priority and inserted the alteration
    /// into its sorted list.
    /// </summary>
    public virtual void OnAlterationAdded()
    {
        this.WorldEntityMappingService = null;
        this.positionService = null;

        // The world positioning service comes from the running game's own service container, not
        // the global one.
        IGameService gameService = Services.GetService<IGameService>();

        if (gameService != null && gameService.Game != null && gameService.Game.Services != null)
        {
            this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
            if (this.worldPositionningService == null)
            {
                Diagnostics.LogWarning("World positionning service should not be 'null'.");
            }
        }

        IViewService viewService = Services.GetService<IViewService>();

        // The view-side services are only found when the current view is a WorldView; otherwise
        // they stay null.
        if (viewService != null && viewService.CurrentView != null)
        {
            WorldView worldView = viewService.CurrentView as WorldView;

            if (worldView != null)
            {
                this.positionService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
                this.WorldEntityMappingService = worldView.CurrentWorldViewTechnique.GetService<IWorldEntityMappingService>();
                this.FxService = worldView.CurrentWorldViewTechnique.GetService<IFxService>();
            }
        }

        // Fallback: reuse an FxManager already on fxManagerParent, or add one, and make sure it is
        // enabled.
        if (this.FxService == null && this.fxManagerParent != null)
        {
            this.FxService = this.fxManagerParent.GetComponent<FxManager>();

            if (this.FxService == null)
            {
                this.fxManagerParent.AddComponent<FxManager>();

                this.FxService = this.fxManagerParent.GetComponent<FxManager>();
            }

            (this.FxService as FxManager).enabled = true;
        }

		// Cached so subclasses can send events to the other alterations on the same GameObject.
		this.AlterationController = this.GetComponent<AlterationController>();
    }


	public virtual void OnAlterationRemoved()
	{
	}

	public virtual void OnDisable()
	{
	}

	/// <summary>
	/// Sets the default priority before AddAlteration overrides it from the data, since Awake runs
	/// as soon as the component is added.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.Priority = LowPriority;
	}

    /// <summary>
    /// Runs the OnDisable hook first, then drops the cached service references.
    /// </summary>
    protected virtual void OnDestroy()
    {
        this.OnDisable();

        this.worldPositionningService = null;
        this.positionService = null;
        this.WorldEntityMappingService = null;
        this.FxService = null;
    }
}
