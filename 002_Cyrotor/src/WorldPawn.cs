using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Math;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation.DownloadableContent;
using Cyrotor.WorldGenerator.Generator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Update does nothing until Unit is set, so Ignite must run before the pawn reacts each frame;
/// Awake only caches components found on the same game object and its children.
/// </summary>
public class WorldPawn : AlterableBehavior
{
    /// <summary>
    /// Shader keyword pair toggled by SetupCamouflageMaterialState; on each material one is enabled
    /// and the other disabled, never both.
    /// </summary>
    public static readonly string KeywordCamouflageOff = "CAMOUFLAGE_OFF";

    public static readonly string KeywordCamouflageOn = "CAMOUFLAGE_ON";

    /// <summary>
    /// Seconds for a full 0-to-1 shape-shift when the change is not forced;
    /// TransitionShiftingFormTo scales it by the size of the change, so a shift from 0.5 to 1 takes
    /// 0.5 seconds.
    /// </summary>
    public static float SeasonChangeShiftingDelay = 1f;

    /// <summary>
    /// Same as the seasonal delay but used when UpdateShiftingFormState is called with
    /// isForceShift; a full 0-to-1 forced shift takes 0.5 seconds.
    /// </summary>
    public static float ForceShiftingDelay = 0.5f;

    /// <summary>
    /// Rate of the exponential altitude smoothing in PerformAlternativeMove: each frame keeps
    /// exp(-dt*6.2) of the current height, which at dt = 1/60 is about 0.902, so roughly 10% of the
    /// gap to the ground is closed per frame.
    /// </summary>
    private static readonly float SmoothAltitudeExpFactor = 6.2f;

    private static readonly string HighLightColorProperty = "_HighLightColor";

    /// <summary>
    /// Resources path of the camouflage layer; DoesRendererNeedCamouflageDuplicate compares its
    /// shader name with a renderer's shaders, and ExtractMaterials appends a copy of it to eligible
    /// renderers.
    /// </summary>
    private static readonly string CamouflageMaterialName = "Materials/Characters/CH_Camouflage";

    private static readonly string FactionColorShaderPropertyName = "_FactionColor";

    private static readonly string VisibilityStatusShaderName = "_VisibilityStatus";

    private static readonly string ShiftingFormStatusShaderName = "_ShiftingFormStatus";

    /// <summary>
    /// Prefix that TranslateShaderForEquipmentPanel puts in front of a shader name to find the
    /// variant used in the equipment panel; shaders already starting with it are left as they are.
    /// </summary>
    private static readonly string NoFowPrefix = "NoFOW/";

    public float Speed = 2f;

    public float MaxSpeed = 2f;

    public float MinimumSpeed = 0.8f;

    /// <summary>
    /// Degrees per second; Tracking uses it as the base turn speed, and TurnAlternative divides by
    /// it to get the whole-number multiplier sent to the animator's Turn parameter.
    /// </summary>
    public float DefaultRotationSpeed = 240f;

    /// <summary>
    /// Applied when the pawn must turn more than 160 degrees, either to face the first path arc or
    /// to reach the final orientation; with the default 3 a 240 deg/s turn becomes 720 deg/s.
    /// </summary>
    public float HalfTurnRotationSpeedFactor = 3f;

    /// <summary>
    /// When set, half turns over 160 degrees store a rotation speed of -1, which TurnAlternative
    /// treats as an instant snap instead of a timed turn.
    /// </summary>
    public bool TeleportOnHalfTurn;

    /// <summary>
    /// Material instances collected from every child renderer by ExtractMaterials, including any
    /// appended camouflage copy; null until extraction, and every shader-writing loop checks for
    /// that. OnDestroy destroys them.
    /// </summary>
    private UnityEngine.Material[] materials;

    /// <summary>
    /// Set by Ignite; while true the pawn stays fully visible regardless of camouflage, its shaders
    /// are swapped to the prefixed variants, and ApplyBodyStance does not take the embarked
    /// shortcut.
    /// </summary>
    private bool isInEquipmentPanel;

    /// <summary>
    /// Visibility fade keyframes: visibility goes linearly from visibilityAtDate0 at date0 to
    /// visibilityAtDate1 at date1, in Time.time seconds. The starting dates 0 and 0.1 keep the
    /// date0 &lt;= date1 assertion true before any transition has run.
    /// </summary>
    private float visibilityAtDate0 = 1f;

    private float visibilityAtDate1 = 1f;

    private float date0;

    private float date1 = 0.1f;

    /// <summary>
    /// IsTracking as seen in the previous Update; a difference from the current value marks a move
    /// start or stop.
    /// </summary>
    private bool lastIsTracking;

    /// <summary>
    /// Attachment objects spawned by ApplyBodyStance; each later stance application destroys and
    /// clears them before spawning new ones.
    /// </summary>
    private List<GameObject> items = new List<GameObject>();

    private bool camouflaged;

    /// <summary>
    /// Set to true the first time the pawn becomes camouflaged and not cleared anywhere in this
    /// class; while true, ExtractMaterials adds a camouflage layer to eligible renderers.
    /// </summary>
    private bool needCamouflageMaterial;

    /// <summary>
    /// Shape-shift keyframes, kept apart from the visibility ones: value shiftingFormAtDate0 at
    /// shiftingFormDate0 going to shiftingFormAtDate1 at shiftingFormDate1. shiftingForm is the
    /// last value applied and the start value of the next transition.
    /// </summary>
    private float shiftingFormAtDate0;

    private float shiftingFormAtDate1;

    private float shiftingForm;

    private float shiftingFormDate0;

    private float shiftingFormDate1;

    /// <summary>
    /// Multicast callbacks collected by SetVisible; UpdateVisibility invokes them once, with the
    /// final logical state, when the transition timer expires, then clears them.
    /// </summary>
    private VisibilityUpdateDoneDelegate visisibilityUpdateDone;

    /// <summary>
    /// Logical visibility, which changes only when UpdateVisibility commits visibilityWanted after
    /// visibilityUpdateEndTime; the rendered fade value lives in the date0/date1 keyframes instead.
    /// </summary>
    private bool visibilityCurrent;

    private bool visibilityWanted;

    private bool isUpdatingVisibility;

    private float visibilityUpdateEndTime;

    /// <summary>
    /// Cached in Awake from the pawn and its children; only their emission is switched on and off,
    /// by SetParticleSystemsActive.
    /// </summary>
    private UnityEngine.ParticleSystem[] particleSystems;

    /// <summary>
    /// Shader property IDs resolved on first use; -1 means not resolved yet. They are static, so
    /// every pawn shares the same resolved IDs.
    /// </summary>
    private static int factionColorShaderPropertyId = -1;

    private static int visibilityStatusShaderId = -1;

    private static int shiftingFormStatusShaderId = -1;

    /// <summary>
    /// Lean goal derived from the angle of the latest spline arc; currentLean moves toward it by at
    /// most 0.5 per second and drives the animator's Lean float.
    /// </summary>
    private float targetLean;

    private float currentLean;

    /// <summary>
    /// Handle of the running Tracking coroutine, or null. It is stopped by name with
    /// StopCoroutine("Tracking"), which works because Track starts it through the string overload.
    /// </summary>
    private UnityEngine.Coroutine tracking;

    /// <summary>
    /// Cached in Ignite; PositionCurrent and all movement code read it, so they need Ignite to have
    /// run.
    /// </summary>
    private Transform myTransform;

    public WorldPawnAnimatorConstraint AnimatorConstraint { get; protected set; }

    public WorldPawnSfxConstraint SfxConstraint { get; protected set; }

    /// <summary>
    /// Falls back to 1 when the pawn has no animator constraint component.
    /// </summary>
    public float AnimatorSpeedScale
    {
        get
        {
            if (this.AnimatorConstraint != null)
            {
                return this.AnimatorConstraint.AnimationSpeedScaleFactorCurrent;
            }
            return 1f;
        }
    }

    /// <summary>
    /// Undefined means the pawn keeps whatever heading it has at the end of the path; any other
    /// value adds a final turn after the spline is finished.
    /// </summary>
    public WorldOrientation FinalWorldOrientation
    {
        get;
        set;
    }

    // Used to give each pawn a different orientation to break up synchronicity of character turn animations
    public int OrientationOffset
    {
        get;
        set;
    }

    // Index of the pawn in the army formation. Used by the revised mounts animations code.
    public int FormationIndex
    {
        get;
        set;
    }

    /// <summary>
    /// Set once per Ignite and otherwise read-only from outside.
    /// </summary>
    public int Index
    {
        get;
        private set;
    }

    /// <summary>
    /// Provides terrain height, the wrapping world width used by Translate, and waypoint correction
    /// in Track; movement and Translate use it without a null check.
    /// </summary>
    [Ancillary]
    private IGlobalPositionningService GlobalPositionningService { get; set; }

    /// <summary>
    /// Base pawns report alive; subclasses may override.
    /// </summary>
    public virtual bool IsAlive
    {
        get { return true; }
    }

    /// <summary>
    /// True from the moment Track starts the coroutine, including its initial delay, until the
    /// coroutine ends or is stopped.
    /// </summary>
    public bool IsTracking { get { return this.tracking != null; } }

    public UnityEngine.Color FactionColor { get; protected set; }

    /// <summary>
    /// Represents the current position of the pawn.
    /// </summary>
    public Vector3 PositionCurrent
    {
        get { return this.myTransform.position; }
    }

    /// <summary>
    /// Represents the direction the pawn should turn towards, even if it does not turns there yet.
    /// </summary>
    public Vector3 TargetDirection { get; set; }

    /// <summary>
    /// Represents the last position the pawn is supposed to track.
    /// </summary>
    public Vector3 TargetPosition { get; set; }

    /// <summary>
    /// Only shifted by Translate in this class, alongside TargetPosition.
    /// </summary>
    private Vector3 TargetPositionAtStart { get; set; }

    /// <summary>
    /// Represents the unit handled by this pawn.
    /// </summary>
    public Unit Unit { get; set; }

    /// <summary>
    /// Represents the list of waypoint the unit is supposed to follow. The first waypoint is the position of the unit on the map.
    /// </summary>
    public Vector3[] Waypoints { get; set; }

    [Ancillary]
    private IWorldEntityMappingService WorldEntityMappingService { get; set; }

    /// <summary>
    /// Animator handling the animation of this pawn.
    /// </summary>

    public UnityEngine.Animator Animator { get; protected set; }

    public bool Camouflaged
    {
        get { return this.camouflaged; }
    }

    /// <summary>
    /// Path built by Tracking; null means no path to follow, in which case PerformAlternativeMove
    /// only handles the final orientation turn.
    /// </summary>
    private BezierPathDetailedInterpolation MotionSpline { get; set; }

    /// <summary>
    /// Distance travelled along MotionSpline; StartMove sets it to 0, or to the full length when
    /// the arrival time has already passed.
    /// </summary>
    private float DistanceOnMotionSpline { get; set; }

    private BezierPathDetailed.ArcData CurrentMotionSplineArc { get; set; }

    /// <summary>
    /// Base travel speed along the spline, set by StartMove from the remaining time; each frame
    /// multiplies it by the current arc's SpeedCoef.
    /// </summary>
    private float SpeedMaxOnMotionSpline { get; set; }

    /// <summary>
    /// Last position and rotation sampled from the spline, before the altitude correction is
    /// applied to the transform.
    /// </summary>
    private Vector3 TheoricalPositionCurrent { get; set; }

    private Quaternion TheoricalRotationCurrent { get; set; }

    /// <summary>
    /// True between StartMove and the end of the spline; while false with a path present, the pawn
    /// is still turning to face the first arc.
    /// </summary>
    private bool IsMoving { get; set; }

    /// <summary>
    /// Keeps the Tracking loop running; PerformAlternativeMove clears it once the path and any
    /// final turn are done.
    /// </summary>
    private bool MotionSequenceActivated { get; set; }

    /// <summary>
    /// Arrival deadline on the Game.Time clock; StartMove subtracts Game.Time from it to get the
    /// time left for the whole path.
    /// </summary>
    private double EstimatedTimeOfArrival { get; set; }

    /// <summary>
    /// Degrees per second for the turn before moving and for the final turn; a negative value means
    /// turn instantly.
    /// </summary>
    private float StartingRotationSpeed { get; set; }

    private float FinalRotationSpeed { get; set; }

    /// <summary>
    /// Fades from the current interpolated visibility to the value ComputePawn3DVisibility gives,
    /// so a camouflaged or hidden pawn outside the equipment panel targets 0, then notifies the
    /// alteration controller.
    /// </summary>
    public void AppearUponCreation(float duration)
    {
        float pawnVisibility = this.ComputePawn3DVisibility();
        this.TransitionVisibilityTo(pawnVisibility, duration, true);
        this.AlterationController.NotifyEvent(Alteration.Events.AppearUponCreation, new object[0]);
    }

    /// <summary>
    /// Samples the fade at Time.time: before date0 it returns the start value, at or after date1
    /// the end value, in between a linear blend. Example: date0 = 10, date1 = 10.5, values 0 to 1,
    /// time 10.2 gives t = 0.4 and visibility 0.4.
    /// </summary>
    public float CurrentVisibility()
    {
        Diagnostics.Assert(date0 <= date1);
        float currentTime = UnityEngine.Time.time;

        if (currentTime >= date1)
        {
            return visibilityAtDate1;
        }
        else if (currentTime < date0)
        {
            return visibilityAtDate0;
        }
        else
        {
            // The interpolation branch is reached only when date0 <= time < date1; the 0.001 floor
            // keeps the divisor from being tiny.
            float den = Math.Max(0.001f, date1 - date0);
            float t = (currentTime - date0) / den;
            return visibilityAtDate0 * (1f - t) + visibilityAtDate1 * t;
        }
    }

    /// <summary>
    /// The time taken is duration multiplied by the current visibility, so a pawn already at 0.5
    /// fades out in half of duration.
    /// </summary>
    public void DisappearUponKill(float duration)
    {
        this.TransitionVisibilityTo(0f, duration, true);
    }

    /// <summary>
    /// Waits for the base ignition first, then stores the unit and services, caches the transform
    /// that ApplyBodyStance parents attachments to, and resets the path before building the body.
    /// </summary>
    public virtual IEnumerator Ignite(Unit unit, int index, bool isInEquipmentPanel, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        yield return base.Ignite();
        this.Unit = unit;
        this.Index = index;
        this.isInEquipmentPanel = isInEquipmentPanel;
        this.visibilityCurrent = true;
        this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
        this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();
        this.myTransform = base.transform;
        this.MotionSpline = null;
        this.OrientationOffset = 0;
        yield return this.ApplyBodyStance();
    }

    /// <summary>
    /// A Trigger parameter is fired; a Boolean parameter is flipped from its current value. Empty
    /// names or any other parameter type leave the animator unchanged.
    /// </summary>
    public void OnArmyAction(ArmyAction armyAction)
    {
        if (!string.IsNullOrEmpty(armyAction.AnimationParameterName) && !string.IsNullOrEmpty(armyAction.AnimationParameterType))
        {
            switch (armyAction.AnimationParameterType)
            {
                case "Trigger":
                    {
                        this.Animator.SetTrigger(armyAction.AnimationParameterName);
                        break;
                    }
                case "Boolean":
                    {
                        bool parameterValue = this.Animator.GetBool(armyAction.AnimationParameterName);
                        this.Animator.SetBool(armyAction.AnimationParameterName, !parameterValue);
                        break;
                    }
            }
        }
    }

    [Obsolete]
    public void RefreshEntityMaterial(CursorTarget cusorTarget)
    {
        // [Obsolete]: This code is NOT used anymore: it is related to the old referenced between Entity/Player (previously the Unit)
        // When the entity was hovered by the mouse, we were highlighting the entity representation by setting a shader parameter (HighLightColorProperty)
        if (this.materials == null)
        {
            return;
        }

        // Red is the fallback color when the garrison has no empire.
        UnityEngine.Color color = UnityEngine.Color.red;

        if (this.Unit.Garrison.Empire != null)
        {
            color = this.Unit.Garrison.Empire.Color;
        }

        if (cusorTarget.Selected)
        {
            for (int index = 0; index < this.materials.Length; index++)
            {
                this.materials[index].SetColor(HighLightColorProperty, color);
            }
        }
        else
        {
            if (cusorTarget.Highlighted)
            {
                // Blending 80% toward the faction color leaves a 20% white tint for a hovered but
                // unselected pawn.
                color = UnityEngine.Color.Lerp(UnityEngine.Color.white, color, 0.8f);

                for (int index = 0; index < this.materials.Length; index++)
                {
                    this.materials[index].SetColor(HighLightColorProperty, color);
                }
            }
            else
            {
                for (int index = 0; index < this.materials.Length; index++)
                {
                    this.materials[index].SetColor(HighLightColorProperty, UnityEngine.Color.white);
                }
            }
        }
    }

    /// <summary>
    /// Drops the unit and service references and stops any running Tracking coroutine before the
    /// base release.
    /// </summary>
    public override void Release()
    {
        this.Unit = null;
        this.WorldEntityMappingService = null;
        this.GlobalPositionningService = null;

        // Stop the Tracking coroutine, if any.
        if (this.tracking != null)
        {
            StopCoroutine("Tracking");
            this.tracking = null;
        }

        base.Release();
    }

    /// <summary>
    /// Runs ApplyBodyStance again as a coroutine, rebuilding attachments, animator controller and
    /// materials from the unit's current state.
    /// </summary>
    public void ResetBodyStance()
    {
        Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.ApplyBodyStance());
    }

    /// <summary>
    /// Picks the color in priority order: privateer armies get the privateer color, then the
    /// garrison's empire color, then the active player's empire color, and gray if none applies.
    /// The chosen color is then written to each extracted material that has the faction color
    /// property.
    /// </summary>
    public void SetupFactionColor()
    {
        FactionColor = UnityEngine.Color.gray;
        Diagnostics.Assert(this.Unit != null);

        // Gets the faction color.
        Army army = this.Unit.Garrison as Army;

        if (army != null && army.IsPrivateers)
        {
            FactionColor = Game.PrivateersColor;
        }
        else if (this.Unit.Garrison != null && this.Unit.Garrison.Empire != null)
        {
            FactionColor = this.Unit.Garrison.Empire.Color;
        }
        else
        {
            var gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
            if (gameService != null && gameService.Game != null)
            {
                var playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null)
                {
                    var empire = playerControllerRepository.ActivePlayerController.Empire as Empire;
                    if (empire != null)
                        FactionColor = empire.Color;
                }
            }
        }

        // Resolved once and shared by all pawns through the static field.
        if (factionColorShaderPropertyId == -1)
        {
            factionColorShaderPropertyId = UnityEngine.Shader.PropertyToID(FactionColorShaderPropertyName);
        }

        if (this.materials != null)
        {
            for (int index = 0; index < this.materials.Length; index++)
            {
                if (this.materials[index] != null && this.materials[index].HasProperty(factionColorShaderPropertyId))
                {
                    this.materials[index].SetColor(factionColorShaderPropertyId, this.FactionColor);
                }
            }
        }
    }

    /// <summary>
    /// Compares the request with visibilityCurrent, which only changes when a transition timer
    /// expires in UpdateVisibility, so a request that matches the committed state returns early
    /// even while a transition toward the other state is still running.
    /// </summary>
    public void SetVisible(bool visible, float transitionDuration, VisibilityUpdateDoneDelegate visibilityDone = null)
    {
        // [TROOP_VISIB_01] This is the origin of life for the "SetVisible" stuff

        if (this.visibilityCurrent == visible)
        {
            return;
        }

        this.visibilityWanted = visible;
        this.isUpdatingVisibility = true;
        // The commit timer always uses the full transitionDuration, while the shader fade is
        // scaled by how far visibility must change, so the callbacks can fire after the fade has
        // already ended.
        this.visibilityUpdateEndTime = UnityEngine.Time.time + transitionDuration;

        if (visibilityDone != null)
        {
            this.visisibilityUpdateDone += visibilityDone;
        }

        if (visible)
        {
            // Particle emission comes back only when the transition completes (the callback gets
            // true); hiding turns emission off at once.
            this.visisibilityUpdateDone += this.SetParticleSystemsActive;
            // A camouflaged pawn outside the equipment panel fades to 0 even when it is made
            // visible.
            float visibility = this.camouflaged && !this.isInEquipmentPanel ? 0f : 1f;
            this.TransitionVisibilityTo(visibility, transitionDuration, true);
        }
        else
        {
            this.SetParticleSystemsActive(false);
            this.TransitionVisibilityTo(0f, transitionDuration, true);
        }
    }

    /// <summary>
    /// Throws on a null array; otherwise stops any previous run first, so an empty array just halts
    /// the pawn. The arguments travel as one object array because the string overload of
    /// StartCoroutine accepts a single argument, and Tracking unpacks them in the same order.
    /// </summary>
    [ToutePourrite]
    public void Track(Vector3[] waypoints, double estimatedTimeOfArrival, float delay, WorldOrientation finalOrientation = WorldOrientation.Undefined, float rotationSpeedScaleFactor = 1f)
    {
        if (waypoints == null)
        {
            throw new ArgumentNullException("waypoints");
        }

        if (this.tracking != null)
        {
            StopCoroutine("Tracking"); // Or we end up with several following coroutines to the same target.
            this.tracking = null;
        }

        if (waypoints.Length == 0)
        {
            return;
        }

        this.FinalWorldOrientation = finalOrientation;
        // Passed by ref so the service can rewrite the array; the coroutine, TargetPosition and
        // TargetDirection all use the result.
        this.GlobalPositionningService.FixCyclicInconsistencies(ref waypoints);
        this.tracking = this.StartCoroutine("Tracking", new object[] { waypoints, estimatedTimeOfArrival, delay, rotationSpeedScaleFactor });
        this.TargetPosition = waypoints[0];
        // With at least two waypoints, the first waypoint is the pawn's own position, so the
        // initial direction runs from it to the second waypoint.
        if (waypoints.Length > 1)
        {
            Vector3 direction = waypoints[1] - waypoints[0];
            Vector3 flattenedDirection = new UnityEngine.Vector3(direction.x, 0f, direction.z);
            this.TargetDirection = flattenedDirection.normalized;
        }

        // Snaps the pawn's current position onto the terrain height at its x and z.
        if (this.GlobalPositionningService != null)
        {
            float yPosition = this.GlobalPositionningService.GetYPosition(this.transform.position);
            this.transform.position = new UnityEngine.Vector3(this.transform.position.x, yPosition, this.transform.position.z);
        }
    }

    /// <summary>
    /// Move this pawn before it starts to move.
    /// Note: The pawn is assumed not to be tracking.
    /// </summary>
    public void Translate(UnityEngine.Vector3 difference)
    {
        this.transform.position -= difference;
        this.TargetPosition -= difference;
        this.TargetPositionAtStart -= difference;

        if (difference.x > GlobalPositionningService.WorldRectangle.width * 0.5f)
        {
            difference.x = difference.x - GlobalPositionningService.WorldRectangle.width;
        }
        else if (difference.x < GlobalPositionningService.WorldRectangle.width * -0.5f)
        {
            difference.x = difference.x + GlobalPositionningService.WorldRectangle.width;
        }

        // Performed even if motion sequence is missing for future developments
        if (this.Waypoints != null)
        {
            for (int index = 0; index < this.Waypoints.Length; index++)
            {
                this.Waypoints[index] -= difference;
            }
        }

        if (this.MotionSpline != null)
        {
            int arcsCount = this.MotionSpline.GetArcsCount();
            for (int index = 0; index < arcsCount; index++)
            {
                BezierPathDetailed.ArcData arc = this.MotionSpline.GetArcByIndex(index);
                // ArcData is a reference type (it is assigned null elsewhere), so this moves the
                // spline's own arcs in place.
                arc.Position -= difference;
            }
        }
    }

    /// <summary>
    /// Decides camouflage from the army's flag, or, for a unit without an army that carries the
    /// temporary tag, from a positive stealth or camouflage level; subclasses can turn it off with
    /// ShouldFeedbackArmyCamouflageState. It acts only when the state changes.
    /// </summary>
    public void UpdateCamouflagedState()
    {
        bool isCamouflage = false;
        if (this.ShouldFeedbackArmyCamouflageState())
        {
            Army army = this.Unit.Garrison as Army;
            if (army != null)
            {
                isCamouflage = army.IsCamouflaged;
            }
            else
            {
                // If we are in the equipment panel and the unit has just been created, may be it is under construction!
                // In this case we show properties as temporary one.

                if (this.Unit.SimulationObject.Tags.Contains(DepartmentOfDefense.TagTemporary))
                {
                    float levelOfStealth = this.Unit.GetPropertyValue(SimulationProperties.LevelOfStealth);
                    if (levelOfStealth > 0)
                    {
                        isCamouflage = true;
                    }
                    else
                    {
                        float levelOfCamouflage = this.Unit.GetPropertyValue(SimulationProperties.LevelOfCamouflage);
                        if (levelOfCamouflage > 0)
                        {
                            isCamouflage = true;
                        }
                    }
                }
            }
        }

        if (isCamouflage != this.camouflaged)
        {
            // Changed!
            this.camouflaged = isCamouflage;

            // The first switch to camouflage re-extracts materials, if they were extracted before,
            // so renderers get their camouflage layer, then reapplies the faction color to the new
            // material set.
            if (camouflaged)
            {
                if (!needCamouflageMaterial)
                {
                    needCamouflageMaterial = true;

                    if (materials != null)
                    {
                        this.ExtractMaterials();
                        this.SetupFactionColor();
                    }
                }
            }

            if (materials != null)
            {
                this.SetupCamouflageMaterialState();
            }

            // The 0.5 second fade is scaled by the visibility change, so a full 1-to-0 change
            // takes 0.5 seconds.
            float targetVisibility = this.ComputePawn3DVisibility();

            this.TransitionVisibilityTo(targetVisibility, 0.5f);
        }
    }

    /// <summary>
    /// Only units tagged as shifters react. The fade starts from the previous shiftingForm, so the
    /// field is updated after TransitionShiftingFormTo and not before; storing it first would make
    /// every transition zero-length.
    /// </summary>
    public void UpdateShiftingFormState(bool isForceShift)
    {
        if (!this.Unit.SimulationObject.Tags.Contains(DownloadableContent13.AffinityShifters))
        {
            return;
        }

        // Read shifting form.
        float shiftingForm = this.Unit.GetPropertyValue(SimulationProperties.ShiftingForm);

        // Extracts materials on demand so the shift status has materials to write to.
        if (materials == null)
        {
            ExtractMaterials();
            SetupFactionColor();
        }

        float duration = !isForceShift ? SeasonChangeShiftingDelay : ForceShiftingDelay;

        TransitionShiftingFormTo(shiftingForm, duration);

        this.shiftingForm = shiftingForm;
    }

    /// <summary>
    /// Re-collects the pawn's materials from its renderers and reapplies the faction color to them.
    /// </summary>
    public void UpdateExtractedMaterials()
    {
        // Extract the materials (after that, there is no more any reference onto our 3D scene)
        ExtractMaterials();

        // Compute the faction color. In this particular case, we are not pushing the visible color to the pawn.
        // This is not needed for booster. If it becomes needed, we need to find a way to remove the color when the player craft boosters.
        SetupFactionColor();
    }

    /// <summary>
    /// Caches the animator, the optional animator and sound constraints, and all child particle
    /// systems before any Ignite call.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        this.Animator = this.GetComponent<UnityEngine.Animator>();
        this.AnimatorConstraint = this.GetComponent<WorldPawnAnimatorConstraint>();
        this.SfxConstraint = this.GetComponent<WorldPawnSfxConstraint>();
        this.particleSystems = this.gameObject.GetComponentsInChildren<UnityEngine.ParticleSystem>();
    }

    /// <summary>
    /// Stops tracking and destroys the instanced materials, except the one whose name matches the
    /// skipped instance, then drops the array.
    /// </summary>
    protected override void OnDestroy()
    {
        if (this.tracking != null)
        {
            StopCoroutine("Tracking");
            this.tracking = null;
        }

        if (this.materials != null)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                // Fix a minor issue: a Particle system is using a material which is not part of the knowledge of the 3D pawn.
                // So, this imply, when the unit scene is destroyed, the destruction of the particle system being not done and so
                // we leak the game object still alive instead of being destroyed. But there is one major issue: we cannot destroy a material
                // which is currently used by a particle system; as if the particle system reaches the end, it is going to reset
                // the associated particle.
                //// Players reported a game crash due to destroying PSKin_Orb_CH_Boost_03 (Instance). This is because the same
                //// material may be shared between the pawn and the booster cinematic. This check is not ideal because in the future we may
                //// end up using other materials in the pawn scene which may also be shared in other services.
                if (this.materials[i].name != "FX_Orb_CH_Boost_03 (Instance)")
                {
                    UnityEngine.Object.DestroyImmediate(this.materials[i]); 
                }

                this.materials[i] = null;
            }
        }

        this.materials = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Clears the tracking handle so IsTracking reads false while the pawn is disabled.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (this.tracking != null)
        {
            StopCoroutine("Tracking");
            this.tracking = null;
        }
    }

    /// <summary>
    /// Starts the new fade from the currently interpolated value, so interrupting a fade does not
    /// jump, and scales the duration by the distance to travel. Example: current 0.4, target 1,
    /// duration 0.5 gives a 0.3 second fade. Shaders receive both keyframes and their dates rather
    /// than a single value.
    /// </summary>
    protected void TransitionVisibilityTo(float visibility, float duration, bool applyToMaterials = true)
    {
        Diagnostics.Assert(visibility >= 0f);
        Diagnostics.Assert(visibility <= 1f);
        Diagnostics.Assert(duration >= 0f);

        float currentVisibility = CurrentVisibility();
        float visibilityDelta = Math.Abs(currentVisibility - visibility);
        float realisticDuration = duration * visibilityDelta;
        float currentTime = UnityEngine.Time.time;
        date0 = currentTime;
        date1 = currentTime + realisticDuration;
        visibilityAtDate0 = currentVisibility;
        visibilityAtDate1 = visibility;

        if (applyToMaterials)
        {
            this.ApplyCurrentVisibilityStatusToMaterials();
        }
    }

    /// <summary>
    /// Vector layout: x end value, y end date, z start value, w start date, all in the same time
    /// base as Time.time.
    /// </summary>
    protected void ApplyCurrentVisibilityStatusToMaterials()
    {
        // [TROOP_VISIB_02] Pass the Visibility to Shader.
        UpdateMaterialVisibilityStatus(new Vector4(this.visibilityAtDate1, date1, this.visibilityAtDate0, date0));
    }

    /// <summary>
    /// Mirrors TransitionVisibilityTo for the shape-shift value, using the same duration scaling: a
    /// shift from 0.2 to 0.8 over 1 second takes 0.6 seconds.
    /// </summary>
    protected void TransitionShiftingFormTo(float newShiftingForm, float duration)
    {
        Diagnostics.Assert(newShiftingForm >= 0f);
        Diagnostics.Assert(newShiftingForm <= 1f);
        Diagnostics.Assert(duration >= 0f);

        float shiftingFormDelta = Math.Abs(this.shiftingForm - newShiftingForm);
        float realisticDuration = duration * shiftingFormDelta;
        float currentTime = UnityEngine.Time.time;
        // The shape-shift fade keeps its own dates, separate from the visibility fade.
        this.shiftingFormDate0 = currentTime;
        this.shiftingFormDate1 = currentTime + realisticDuration;
        this.shiftingFormAtDate0 = this.shiftingForm;
        this.shiftingFormAtDate1 = newShiftingForm;

        this.ApplyCurrentShiftingFormStatusToMaterials();
    }

    /// <summary>
    /// Same layout as the visibility vector: end value, end date, start value, start date.
    /// </summary>
    protected void ApplyCurrentShiftingFormStatusToMaterials()
    {
        UpdateMaterialShiftingFormStatus(new Vector4(this.shiftingFormAtDate1, this.shiftingFormDate1, this.shiftingFormAtDate0, this.shiftingFormDate0));
    }

    /// <summary>
    /// Detects edges of IsTracking to fire the naval start and stop sounds once per move, then
    /// checks whether a SetVisible transition has finished.
    /// </summary>
    protected virtual void Update()
    {
        if (this.Unit == null)
        {
            return;
        }

        if (lastIsTracking != this.IsTracking)
        {
            if (this.IsTracking)
            {
                this.OnMoveStart();
            }
            else
            {
                this.OnMoveStop();
            }
        }

        lastIsTracking = this.IsTracking;

        this.UpdateVisibility();
    }

    /// <summary>
    /// Subclasses return false to keep the pawn from showing the army's camouflage state.
    /// </summary>
    protected virtual bool ShouldFeedbackArmyCamouflageState()
    {
        return true;
    }

    /// <summary>
    /// 0 when the pawn is logically hidden or camouflaged, but 1 in the equipment panel whatever
    /// the state.
    /// </summary>
    protected float ComputePawn3DVisibility()
    {
        return (!visibilityCurrent || camouflaged) && !isInEquipmentPanel ? 0f : 1f;
    }

    /// <summary>
    /// Naval armies only: plays the stop event and stops the looping move event. When a sound
    /// constraint exists its names replace the fallbacks, and an empty name skips that event.
    /// </summary>
    private void OnMoveStop()
    {
        Army army = Unit == null ? null : Unit.Garrison as Army;
        if (army != null && army.IsNaval)
        {
            AudioEmitter emitter = this.gameObject.GetComponent<AudioEmitter>();
            if (emitter != null)
            {
                //THIS IS THE ON MOVEMENT -> WIND -> BUT THE EVENT IS ONLY TRIGGERED ONCE, INSIDE UPDATE INSTEAD
                string eventName = "Sfx/Boats/Boat_End"; // fall back
                string persistentEventName = "Sfx/Boats/Boat_Loop"; // fall back
                if (this.SfxConstraint != null)
                {
                    eventName = this.SfxConstraint.EventNameOnNavalMoveStop;
                    persistentEventName = this.SfxConstraint.EventNameONavalMove;
                }
                if (!string.IsNullOrEmpty(eventName))
                {
                    emitter.PlayEvent(eventName);
                }
                if (!string.IsNullOrEmpty(persistentEventName))
                {
                    emitter.StopPersistentEvent(persistentEventName);
                }
            }
        }
    }

    /// <summary>
    /// Naval armies only: plays the start event at once if the emitter is ready, otherwise through
    /// the emitter's own coroutine, and starts the looping move event.
    /// </summary>
    private void OnMoveStart()
    {
        Army army = Unit == null ? null : Unit.Garrison as Army;
        if (army != null && army.IsNaval)
        {
            AudioEmitter emitter = this.gameObject.GetComponent<AudioEmitter>();
            if (emitter != null)
            {
                //THIS IS THE ON MOVEMENT -> WIND -> BUT THE EVENT IS ONLY TRIGGERED ONCE, INSIDE UPDATE INSTEAD
                string eventName = "Sfx/Boats/Boat_Start"; // fall back
                string persistentEventName = "Sfx/Boats/Boat_Loop"; // fall back
                if (this.SfxConstraint != null)
                {
                    eventName = this.SfxConstraint.EventNameOnNavalMoveStart;
                    persistentEventName = this.SfxConstraint.EventNameONavalMove;
                }
                if (!string.IsNullOrEmpty(eventName))
                {
                    if (emitter.IsReady)
                    {
                        emitter.PlayEvent(eventName);
                    }
                    else
                    {
                        emitter.StartCoroutine("PlayEventWhenReady", eventName);
                    }
                }
                if (!string.IsNullOrEmpty(persistentEventName))
                {
                    emitter.PlayPersistantEvent(persistentEventName);
                }
            }
        }
    }

    /// <summary>
    /// Writes only to non-null materials whose shader has the property, so materials without it
    /// keep their look.
    /// </summary>
    private void UpdateMaterialVisibilityStatus(Vector4 visibilityStatus)
    {
        if (visibilityStatusShaderId == -1)
        {
            visibilityStatusShaderId = UnityEngine.Shader.PropertyToID(VisibilityStatusShaderName);
        }

        if (this.materials != null)
        {
            for (int index = 0; index < this.materials.Length; index++)
            {
                // Avoid the effect to be visible for a particle system material.

                if (this.materials[index] != null)
                {
                    if (this.materials[index].HasProperty(visibilityStatusShaderId))
                    {
                        this.materials[index].SetVector(visibilityStatusShaderId, visibilityStatus);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same filtering as the visibility update, for the shape-shift status vector.
    /// </summary>
    private void UpdateMaterialShiftingFormStatus(Vector4 shiftingFormStatus)
    {
        if (shiftingFormStatusShaderId == -1)
        {
            shiftingFormStatusShaderId = UnityEngine.Shader.PropertyToID(ShiftingFormStatusShaderName);
        }

        if (this.materials != null)
        {
            for (int index = 0; index < this.materials.Length; index++)
            {
                // Avoid the effect to be visible for a particle system material.

                if (this.materials[index] != null)
                {
                    if (this.materials[index].HasProperty(shiftingFormStatusShaderId))
                    {
                        this.materials[index].SetVector(shiftingFormStatusShaderId, shiftingFormStatus);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Embarked army units outside the equipment panel skip attachments and animator selection and
    /// only refresh camouflage, shift state and materials. Other units get previous attachments
    /// destroyed, a stance chosen, attachments spawned and an animator controller chosen before the
    /// same refresh.
    /// </summary>
    private IEnumerator ApplyBodyStance()
    {
        Diagnostics.Assert(this.Unit != null);
        Diagnostics.Assert(this.Unit.UnitDesign != null);
        Diagnostics.Assert(this.Unit.UnitDesign.UnitBodyDefinitionReference != null);

        // Handle bodies being embarked, as we have more than one pawn in this situation
        if (this.Unit.Garrison is Army)
        {
            // True only for an embarked unit that is not shown in the equipment panel.
            bool sails = this.Unit.Embarked;
            
            if (sails)
            {
                sails = sails && !this.isInEquipmentPanel;
            }

            if (sails)
            {
                // Camouflage is updated before extraction so needCamouflageMaterial is already set
                // when the renderers are scanned.
                this.UpdateCamouflagedState();
                this.UpdateShiftingFormState(false);

                // Extract the materials (after that, there is no more any reference onto our 3D scene)
                this.ExtractMaterials();

                // Compute the faction color.
                this.SetupFactionColor();

                // Setup Camouflage
                this.SetupCamouflageMaterialState();

                // This seems to be required to not miss the blend when a unit get attacked
                this.ApplyCurrentVisibilityStatusToMaterials();

                yield break;
            }
        }

        // Clears the attachments from any earlier stance application so rebuilding does not stack
        // duplicates.
        if (this.items.Count > 0)
        {
            for (int index = 0; index < this.items.Count; index++)
            {
                UnityEngine.Object.DestroyImmediate(this.items[index]);
            }
            this.items.Clear();
        }

        // First, resolve the unit body stance.
        UnitBodyDefinition uniteBodyDefinition = this.Unit.UnitDesign.UnitBodyDefinition;

        if (uniteBodyDefinition != null)
        {
            if (uniteBodyDefinition.UnitBodyStances == null || uniteBodyDefinition.UnitBodyStances.Length == 0)
            {
                Diagnostics.LogWarning("No stances are defined for unit pawn (design: {0}, body definition: {1}).", this.Unit.UnitDesign.Name, this.Unit.UnitDesign.UnitBodyDefinitionReference.Name);
                yield break;
            }

            // Scans stances from last to first and stops at the first one with no prerequisites or
            // with every prerequisite path valid for the unit. Example: three stances where the
            // last fails a prerequisite and the middle has none, so the middle one is used.
            int index = uniteBodyDefinition.UnitBodyStances.Length - 1;
            while (index >= 0)
            {
                if (uniteBodyDefinition.UnitBodyStances[index].SimulationPathPrerequisites == null || uniteBodyDefinition.UnitBodyStances[index].SimulationPathPrerequisites.Length == 0)
                {
                    break;
                }

                bool prerequisites = true;
                for (int jndex = 0; jndex < uniteBodyDefinition.UnitBodyStances[index].SimulationPathPrerequisites.Length; jndex++)
                {
                    SimulationPath path = new SimulationPath(uniteBodyDefinition.UnitBodyStances[index].SimulationPathPrerequisites[jndex].Path);
                    if (!path.IsSimulationObjectValid(this.Unit))
                    {
                        prerequisites = false;
                        break;
                    }
                }

                if (prerequisites)
                {
                    break;
                }

                index--;
            }

            // Reaching -1 means no stance matched, so the first stance is used.
            if (index < 0 || index >= uniteBodyDefinition.UnitBodyStances.Length)
            {
                Diagnostics.LogWarning("Could not find a best-matching body stance for unit pawn (design: {0}, body definition: {1}), using default.", this.Unit.UnitDesign.Name, this.Unit.UnitDesign.UnitBodyDefinitionReference.Name);
                index = 0;
            }

            // Only a warning; the loop below tolerates a null attachment list.
            if (uniteBodyDefinition.UnitBodyStances[index].Attachments == null || uniteBodyDefinition.UnitBodyStances[index].Attachments.Length == 0)
            {
                Diagnostics.LogWarning("There are no attachments on body stance for unit pawn (design: {0}, body definition: {1}), using default.", this.Unit.UnitDesign.Name, this.Unit.UnitDesign.UnitBodyDefinitionReference.Name);
            }
            
            for (int jndex = 0; uniteBodyDefinition.UnitBodyStances[index].Attachments != null && jndex < uniteBodyDefinition.UnitBodyStances[index].Attachments.Length; jndex++)
            {
                SimulationObject source = null;
                // The local function reads index and jndex, which is valid because FirstOrDefault
                // evaluates it immediately within this iteration.
                bool Func_Predicate(SimulationObject simulationObject)
                {
                    return simulationObject.Tags.Contains(uniteBodyDefinition.UnitBodyStances[index].Attachments[jndex].Slot);
                }
                // Takes the first child simulation object tagged with the attachment's slot; with
                // no such child the attachment is skipped.
                source = Unit.SimulationObject.Children.FirstOrDefault(Func_Predicate);
                
                if (source == null)
                {
                    continue;
                }

                if (this.WorldEntityMappingService != null)
                {
                    GameObject itemGameObject = this.WorldEntityMappingService.Instantiate(uniteBodyDefinition.UnitBodyStances[index].Attachments[jndex].Mapping, source);

                    if (itemGameObject != null)
                    {
                        items.Add(itemGameObject);

                        // Scale is read before reparenting and reapplied afterwards; a scale of
                        // zero or less keeps the prefab's own scale.
                        UnityEngine.Vector3 scale = itemGameObject.transform.localScale;
                        float attachmentScale = uniteBodyDefinition.UnitBodyStances[index].Attachments[jndex].Scale;
                        if (attachmentScale > 0f)
                        {
                            scale *= attachmentScale;
                        }

                        itemGameObject.transform.parent = this.myTransform;

                        // Attach pawn to pawn bone for rigid attachments
                        if (uniteBodyDefinition.UnitBodyStances[index].Attachments[jndex].Bone != null)
                        {
                            string bone = uniteBodyDefinition.UnitBodyStances[index].Attachments[jndex].Bone.Name;
                            if (!string.IsNullOrEmpty(bone))
                            {
                                // Rigid attachments take the bone name as their root; attachments
                                // without that component ignore it.
                                WorldPawnAttachment attachment = itemGameObject.GetComponentInChildren<WorldPawnAttachment>();
                                if (attachment != null)
                                {
                                    attachment.Root = bone;
                                }
                            }
                        }

                        // Centers the attachment on the pawn and copies the pawn's layer onto it
                        // and its children.
                        itemGameObject.transform.localPosition = UnityEngine.Vector3.zero;
                        itemGameObject.transform.localRotation = UnityEngine.Quaternion.identity;

                        itemGameObject.transform.localScale = scale;
                        itemGameObject.SetLayerRecursively(this.gameObject.layer);
                    }
                }
            }

            // Then, check if can resolve animation constraint.
            if (this.AnimatorConstraint != null)
            {
                bool constrained = false;
                if (this.AnimatorConstraint.ConstrainedAnimatorControllers != null)
                {
                    // Try to find a match among constraint
                    for (int jndex = 0; jndex < this.AnimatorConstraint.ConstrainedAnimatorControllers.Length; jndex++)
                    {
                        WorldPawnAnimatorConstraint.ConstrainedAnimatorController constraint = this.AnimatorConstraint.ConstrainedAnimatorControllers[jndex];

                        if (constraint != null)
                        {
                            if (constraint.Controller == null)
                            {
                                continue;
                            }

                            if (constraint.ItemClasses == null || constraint.ItemClasses.Length == 0)
                            {
                                continue;
                            }

                            SimulationObject source = null;
                            var slotName = constraint.SlotName;
                            // A constraint without a slot name checks the MainHand slot and logs a
                            // warning.
                            if (string.IsNullOrEmpty(slotName))
                            {
                                slotName = "MainHand";
                                Diagnostics.LogWarning("Animator constraint does not specify which equipment slot to check; using 'MainHand' by default...");
                            }

                            StaticString tag = new StaticString(slotName);

                            bool Predicate(SimulationObject simulationObject)
                            {
                                return simulationObject.Tags.Contains(tag);
                            }

                            source = Unit.SimulationObject.Children.FirstOrDefault(Predicate);

                            if (source == null)
                            {
                                continue;
                            }

                            string itemClass = source.GetDescriptorNameFromType("ItemClass");
                            if (string.IsNullOrEmpty(itemClass))
                            {
                                continue;
                            }

                            if (constraint.ItemClasses.Contains(itemClass))
                            {
                                this.Animator.runtimeAnimatorController = constraint.Controller;
                                constrained = true;
                                break;
                            }
                        }
                    }
                }

                if (!constrained && this.AnimatorConstraint.DefaultAnimatorController != null)
                {
                    this.Animator.runtimeAnimatorController = this.AnimatorConstraint.DefaultAnimatorController;
                }
            }

            // Setup Camouflage
            this.UpdateCamouflagedState();
            this.UpdateShiftingFormState(false);

            // Extract the materials (after that, there is no more any reference onto our 3D scene)
            this.ExtractMaterials();

            // Compute the faction color.
            this.SetupFactionColor();

            // Setup Camouflage
            this.SetupCamouflageMaterialState();

            // This seems to be required to not miss the blend when a unit get attacked
            this.ApplyCurrentVisibilityStatusToMaterials();

            yield break;

        }
        else
        {
            // Reached when the design has no body definition; nothing is spawned and materials are
            // not extracted.
            Diagnostics.LogError("Could not find a body stance for unit pawn (design: {0}, body definition: {1}).", this.Unit.UnitDesign.Name, this.Unit.UnitDesign.UnitBodyDefinitionReference.Name);
        }
    }

    /// <summary>
    /// Only mesh and skinned mesh renderers qualify, and only once camouflage has been needed. A
    /// renderer whose shaders already end with the camouflage shader's name is skipped, so
    /// extracting again does not add a second layer; otherwise the first material decides.
    /// </summary>
    private bool DoesRendererNeedCamouflageDuplicate(UnityEngine.Renderer oneRenderer)
    {
        // Is this renderer currently using the camouflage material?
        if (needCamouflageMaterial)
        {
            if (oneRenderer as MeshRenderer != null || oneRenderer as SkinnedMeshRenderer != null)
            {
                if (oneRenderer.materials.Length > 0)
                {
                    Material camouflageMaterial = Resources.Load(CamouflageMaterialName, typeof(Material)) as Material;

                    for (int i = 0; i < oneRenderer.materials.Length; i++)
                    {
                        if (oneRenderer.materials[i].shader.name.EndsWith(camouflageMaterial.shader.name))
                        {
                            return false;
                        }
                    }

                    Material material = oneRenderer.materials[0];

                    if (DoesMaterialNeedCamouflageDuplicate(material))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A material qualifies when it has a shader whose name does not contain "Particle".
    /// </summary>
    private bool DoesMaterialNeedCamouflageDuplicate(Material material)
    {
        if (material == null)
            return false;

        Shader shader = material.shader;
        if (shader == null)
            return false;

        string name = shader.name;
        if (name.Contains("Particle"))
            return false;

        return true;
    }

    /// <summary>
    /// Two passes over the child renderers: the first counts materials plus one per renderer that
    /// will get a camouflage layer to size the array, the second appends the layers and copies
    /// every renderer's materials in order.
    /// </summary>
    private void ExtractMaterials()
    {
        UnityEngine.Renderer[] renderers = this.gameObject.GetComponentsInChildren<UnityEngine.Renderer>();
        if (renderers != null && renderers.Length > 0)
        {
            int materialCount = 0;
            for (int i = 0; i < renderers.Length; i++)
            {
                UnityEngine.Renderer oneRenderer = renderers[i];
                materialCount += oneRenderer.materials.Length;
                if (DoesRendererNeedCamouflageDuplicate(oneRenderer))
                {
                    // We will had the camouflage material
                    materialCount += 1;
                }
            }

            this.materials = new UnityEngine.Material[materialCount];

            int index = 0;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer oneRenderer = renderers[i];

                bool doesNeedCamouflageDuplicate = DoesRendererNeedCamouflageDuplicate(oneRenderer);

                // If the camouflage material fails to load, the slot counted for it in the first
                // pass stays null; the material loops elsewhere skip null entries.
                if (doesNeedCamouflageDuplicate)
                {
                    Material camouflageMaterial = Resources.Load(CamouflageMaterialName, typeof(Material)) as Material;
                    if (camouflageMaterial != null)
                    {
                        Material[] materials = oneRenderer.materials;
                        Material[] newMaterials = new Material[materials.Length + 1];
                        for (int j = 0; j < materials.Length; j++)
                        {
                            newMaterials[j] = materials[j];
                        }

                        // Each renderer gets its own copy of the camouflage material instead of
                        // sharing the loaded one.
                        newMaterials[materials.Length] = new Material(camouflageMaterial);
                        oneRenderer.materials = newMaterials;
                    }
                    else
                    {
                        Diagnostics.LogWarning(string.Format("Unable to find material {0}", CamouflageMaterialName));
                        doesNeedCamouflageDuplicate = false;
                    }
                }

                // Read again after assignment so the array includes the appended camouflage layer.
                UnityEngine.Material[] trueMaterials = oneRenderer.materials;

                if (doesNeedCamouflageDuplicate)
                {
                    // The appended layer takes the property values of the renderer's first
                    // material.
                    Material topMaterial = trueMaterials[trueMaterials.Length - 1];
                    Material refMaterial = trueMaterials[0];
                    if (topMaterial != null && refMaterial != null)
                    {
                        topMaterial.CopyPropertiesFromMaterial(refMaterial);
                    }
                }

                for (int j = 0; j < trueMaterials.Length; j++)
                {
                    this.materials[index] = trueMaterials[j];
                    index++;
                }
            }
        }

        // Panel pawns have their shaders swapped right after each extraction, since extraction
        // yields fresh material instances.
        if (isInEquipmentPanel)
        {
            TranslateShaderForEquipmentPanel();
        }
    }

    /// <summary>
    /// Swaps each material's shader for the prefixed variant when it exists; missing variants are
    /// logged and the original shader kept.
    /// </summary>
    private void TranslateShaderForEquipmentPanel()
    {
        Diagnostics.Assert(this.materials != null);
        Diagnostics.Assert(isInEquipmentPanel);

        for (int i = 0; i < this.materials.Length; i++)
        {
            UnityEngine.Material material = this.materials[i];

            string shaderName = material.shader.name;
            if (shaderName.StartsWith(NoFowPrefix))
            {
                continue;
            }

            string noFowShaderName = NoFowPrefix + shaderName;
            UnityEngine.Shader noFowShader = UnityEngine.Shader.Find(noFowShaderName);
            if (noFowShader == null)
            {
                string message = string.Format("Unable to find no Fow shader [{0}] in material [{1}]", noFowShaderName, material.name);
                UnityEngine.Debug.LogWarning(message);

                continue;
            }

            material.shader = noFowShader;
        }
    }

    /// <summary>
    /// Switches emission only, so particles already emitted play out.
    /// </summary>
    private void SetParticleSystemsActive(bool active)
    {
        if (this.particleSystems != null)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                UnityEngine.ParticleSystem.EmissionModule em = particleSystems[i].emission;
                em.enabled = active;
            }
        }
    }

    /// <summary>
    /// Waits the delay, flattens the waypoints, builds the spline and rotation speeds, then calls
    /// PerformAlternativeMove once per frame until MotionSequenceActivated is cleared, finally
    /// clearing the tracking handle.
    /// </summary>
    [ToutePourrite]
    private IEnumerator Tracking(object parameter)
    {
        object[] parameters = parameter as object[];
        Diagnostics.Assert(parameters[0] is Vector3[]);
        Vector3[] waypoints = (Vector3[])parameters[0];
        Diagnostics.Assert(parameters[1] is double);
        double estimatedTimeOfArrival = (double)parameters[1];
        Diagnostics.Assert(parameters[2] is float);
        float delay = (float)parameters[2];
        Diagnostics.Assert(parameters[3] is float);
        float rotationSpeedScaleFactor = (float)parameters[3];

        // The track coroutine is not supposed to handle empty positioning arrays.
        if (waypoints == null || waypoints.Length == 0)
        {
            this.tracking = null;
            yield break;
        }

        this.Waypoints = waypoints;

        // A pawn still marked moving from an interrupted run is set to Speed -1 before waiting out
        // the delay.
        if (IsMoving)
        {
            IsMoving = false;
            Animator.SetFloat("Speed", -1);
        }

        // During the delay the pawn stays put but IsTracking already reads true.
        yield return new UnityEngine.WaitForSeconds(delay);

        // Y is not taken in consideration for the coroutine, so we reset it to 0.
        for (int i = 0; i < this.Waypoints.Length; i++)
        {
            // Flattened in place; this is the same array object stored in Waypoints.
            this.Waypoints[i].y = 0f;
        }

        this.MotionSpline = new BezierPathDetailedInterpolation(this.Waypoints, 0.1f, 0.0f, 0.0f, 0.0f, 0.0f, 0.3f);
        this.MotionSpline.BuildCurve();

        // A path this short becomes no path, so only the final orientation turn remains.
        if (this.MotionSpline.CurveLength <= 0.0001f)
        {
            this.MotionSpline = null;
            this.CurrentMotionSplineArc = null;
        }

        if (this.MotionSpline != null)
        {
            this.CurrentMotionSplineArc = this.MotionSpline.GetArcByIndex(0);
        }

        this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
        this.MotionSequenceActivated = true;

        float rotationSpeed = DefaultRotationSpeed;
        StartingRotationSpeed = rotationSpeed;
        FinalRotationSpeed = rotationSpeed;
        if (this.MotionSpline != null)
        {
            Vector3 targetStartingDirection = this.CurrentMotionSplineArc.Direction;
            // Angle between the current facing and the first arc; above 160 degrees the start turn
            // is boosted or made instant.
            float startingAngle = Vector3.Angle(myTransform.forward, targetStartingDirection);
            // The threshold is reasonably high, but lower it too much can create issues when U-turn are performed
            // by the track path, as close as possible to the curve extremity. It is because, the way the rotation
            // speed is calculated on startup and from the curve extremity position on arrival.
            if (startingAngle > 160.0f)
            {
                if (TeleportOnHalfTurn)
                {
                    StartingRotationSpeed = -1.0f;
                }
                else
                {
                    StartingRotationSpeed *= HalfTurnRotationSpeedFactor;
                }
            }
        }

        // A positive scale factor keeps the -1 instant-turn value negative, so the snap still
        // applies.
        FinalRotationSpeed *= rotationSpeedScaleFactor;
        StartingRotationSpeed *= rotationSpeedScaleFactor;

        while (this.MotionSequenceActivated)
        {
            PerformAlternativeMove();
            yield return null;
        }

        this.tracking = null;
    }

    /// <summary>
    /// Turns at a fixed 240 degrees per second, converted to radians for RotateTowards, and sets
    /// turnDirection only while the facing differs by more than 0.1 in vector length.
    /// </summary>
    private void Turn(Vector3 direction, ref int turnDirection)
    {
        Vector3 diff = myTransform.forward - direction;
        if (diff.magnitude > 0.1f)
        {
            Vector3 normal = Vector3.Cross(myTransform.forward, direction);
            if (normal.y > 0)
            {
                turnDirection = 1;
            }
            else
            {
                turnDirection = -1;
            }

            float rotationSpeed = (float)System.Math.PI * 240f / 180f;
            myTransform.forward = Vector3.RotateTowards(this.myTransform.forward, direction, rotationSpeed * UnityEngine.Time.deltaTime, 0f).normalized;
        }
    }

    /// <summary>
    /// With a path, the pawn first turns to face the first arc and only then starts moving along
    /// the spline; without one, it turns to the final orientation, if any, and then ends the motion
    /// sequence.
    /// </summary>
    private void PerformAlternativeMove()
    {
        if (this.MotionSpline != null)
        {
            // Start Move is not already started, otherwise we turn and setup move speed.
            if (IsMoving == false)
            {
                int turnDirection = 0;
                // A zero-length arc gives no direction to face, so turnDirection stays 0 and
                // movement starts at once.
                if (this.CurrentMotionSplineArc.Length > Mathf.Epsilon)
                {
                    TurnAlternative(this.CurrentMotionSplineArc.Direction, StartingRotationSpeed, ref turnDirection);
                }

                // Do not start to move if there is some rotation to finish.
                if (turnDirection == 0)
                {
                    double timeLeft = this.EstimatedTimeOfArrival - Game.Time;
                    if (FinalWorldOrientation != WorldOrientation.Undefined)
                    {
                        if (TeleportOnHalfTurn)
                        {
                            // Makes the final turn instant in the no-path branch.
                            FinalRotationSpeed = -1.0f;
                        }
                        else
                        {
                            // We need to perform a cross-product of the two vector spaces to be able to calculate the angle between them
                            // and not producing an imperfect angle that will result in not turning force when reaching our final waypoint.
                            Vector3 finalDirection = this.FinalWorldOrientation.ToQuaternion(OrientationOffset) * Vector3.forward;
                            var lastArc = this.MotionSpline.GetArcByIndex(this.MotionSpline.GetArcsCount() - 1);
                            float angle = Vector3.Angle(lastArc.Direction, finalDirection);
                            // The threshold is reasonably high, but lower it too much can create issues when U-turn are performed
                            // by the track path, as close as possible to the curve extremity. It is because, the way the rotation
                            // speed is calculated on startup and from the curve extremity position on arrival.
                            if (angle > 160.0f)
                            {
                                // Boosts the final turn speed used once the spline has been
                                // traversed.
                                FinalRotationSpeed *= HalfTurnRotationSpeedFactor;
                            }

                            float time = angle / FinalRotationSpeed;
                            timeLeft = timeLeft - time;
                        }
                    }
                    this.StartMove();
                }
                else
                {
                    // The Turn integer is the signed rotation multiplier while the start turn is
                    // still running.
                    this.Animator.SetInteger("Turn", turnDirection);
                }
            }

            if (!this.IsMoving)
            {
                return;
            }

            // We setup the max speed following the bezier spline, based on the estimated time of arrival and the relative speed of the path we are following.
            float speedCoef = 1.0f;
            if (this.CurrentMotionSplineArc != null)
            {
                speedCoef = this.CurrentMotionSplineArc.SpeedCoef;
            }
            float speedMaxOnMotionSpline = this.SpeedMaxOnMotionSpline * speedCoef;

            this.DistanceOnMotionSpline += speedMaxOnMotionSpline * UnityEngine.Time.deltaTime;

            // Calculate the position and rotation.
            UnityEngine.Vector3 position = UnityEngine.Vector3.zero;
            UnityEngine.Quaternion rotation = UnityEngine.Quaternion.identity;
            BezierPathDetailed.ArcData arcData = this.CurrentMotionSplineArc;

            bool eos = false;
            // The call returns false once the distance passes the end of the curve, which marks
            // end of spline.
            eos = !this.MotionSpline.GetCurvePositionAndRotation(this.DistanceOnMotionSpline, ref arcData, ref position, ref rotation);

            UnityEngine.Vector3 lookAhead = UnityEngine.Vector3.zero;
            UnityEngine.Quaternion rotationLookahead = UnityEngine.Quaternion.identity;
            BezierPathDetailed.ArcData arcDataLookAhead = this.CurrentMotionSplineArc;
            // The look-ahead sample is used only to anticipate rising terrain.
            this.MotionSpline.GetCurvePositionAndRotation(this.DistanceOnMotionSpline + ZoneMotionService.LookaheadDistance, ref arcDataLookAhead, ref lookAhead, ref rotationLookahead);

            // On entering a new arc the lean target is the arc's relative angle over 60 degrees,
            // signed by the cross product's y. A 30-degree arc gives ±0.5, which currentLean
            // reaches from 0 in one second.
            if (arcData != this.CurrentMotionSplineArc)
            {
                float newTargetLean = 1.0f;
                UnityEngine.Vector3 cross = UnityEngine.Vector3.Cross(this.CurrentMotionSplineArc.Direction, arcData.Direction);
                if (cross.y < 0.0f)
                {
                    newTargetLean = -1.0f;
                }

                this.targetLean = newTargetLean * (arcData.RelativeAngle / 60.0f);
            }

            currentLean = UnityEngine.Mathf.MoveTowards(currentLean, targetLean, 0.5f * UnityEngine.Time.deltaTime);
            Animator.SetFloat("Lean", currentLean);

            // Assign the new arc.
            this.CurrentMotionSplineArc = arcData;

            // Setup the position and rotation from our alternative choices.
            UnityEngine.Vector3 previousPosition = myTransform.localPosition;
            position.y = previousPosition.y; // Do not override Y position, it has been set by the "Translate" function in the coroutine.
            this.TheoricalPositionCurrent = position;
            this.TheoricalRotationCurrent = rotation;
            myTransform.localPosition = position;
            myTransform.localRotation = rotation;

            // Correct the position if unit is too low.
            UnityEngine.Vector3 worldPosition = myTransform.position;
            float worldAltitude = GlobalPositionningService.GetYPosition(worldPosition);

            // The look-ahead point is in the parent's local space, so it is moved into world space
            // before the height lookup.
            UnityEngine.Vector3 worldPositionLookAhead = myTransform.parent.localToWorldMatrix.MultiplyPoint(lookAhead);
            float worldAltitudeLookAhead = GlobalPositionningService.GetYPosition(worldPositionLookAhead);

            float dt = UnityEngine.Time.deltaTime;
            float k = SmoothAltitudeExpFactor;
            float expFactor0 = (float)Math.Exp(-dt * k);
            // Blends current height toward the ground, then never lets it drop below the ground.
            // Example: height 10, ground 12, dt = 1/60 gives 10*0.902 + 12*0.098 = 10.196, raised
            // to 12 by the Max; smoothing shows only when going downhill. Ground more than 0.3
            // higher ahead blends toward that height instead.
            float minAltitude = myTransform.position.y * expFactor0 + (1 - expFactor0) * worldAltitude;

            if(worldAltitudeLookAhead > worldAltitude + 0.3)
            {
                minAltitude = myTransform.position.y * expFactor0 + (1 - expFactor0) * worldAltitudeLookAhead;
            }

            minAltitude = Math.Max(minAltitude, worldAltitude);
            myTransform.position = new UnityEngine.Vector3(worldPosition.x, minAltitude, worldPosition.z);

            // Speed stays positive while moving and -1 when stopped; at the end of spline the path
            // is cleared, so the next frame takes the no-path branch for the final turn.
            if (eos == false)
            {
                if ((speedMaxOnMotionSpline - UnityEngine.Mathf.Epsilon) > 0.0f)
                {
                    this.Animator.SetFloat("Speed", speedMaxOnMotionSpline);
                }
                else
                {
                    this.Animator.SetFloat("Speed", -1);
                }
            }
            else
            {
                this.IsMoving = false;
                this.Animator.SetFloat("Speed", -1);
                this.MotionSpline = null;
            }
        }
        else
        {
            if (FinalWorldOrientation != WorldOrientation.Undefined)
            {
                int turnDirection = 0;
                Vector3 targetDirection = FinalWorldOrientation.ToQuaternion(OrientationOffset) * Vector3.forward;
                TurnAlternative(targetDirection, FinalRotationSpeed, ref turnDirection);

                if (turnDirection == 0)
                {
                    this.MotionSequenceActivated = false;
                }

                this.Animator.SetInteger("Turn", turnDirection);
            }
            else
            {
                this.MotionSequenceActivated = false;
            }
        }
    }

    /// <summary>
    /// Speed is curve length over remaining time, times the spline's time coefficient. Example:
    /// length 12, 4 seconds left, coefficient 1 gives 3 units per second. If the deadline has
    /// passed, distance jumps to the end so the next sample ends the spline.
    /// </summary>
    private void StartMove()
    {
        double timeLeft = this.EstimatedTimeOfArrival - Game.Time;
        float time = (float)timeLeft;
        if (time <= 0)
        {
            this.SpeedMaxOnMotionSpline = float.PositiveInfinity;
            this.DistanceOnMotionSpline = this.MotionSpline.CurveLength;
        }
        else
        {
            this.SpeedMaxOnMotionSpline = this.MotionSpline.CurveLength / time * this.MotionSpline.RequestedTimeCoef;
            this.DistanceOnMotionSpline = 0f;
        }

        this.IsMoving = true;
    }

    /// <summary>
    /// Flattens and normalizes the target, snaps instantly for a negative speed, otherwise turns by
    /// at most speed * deltaTime and snaps once the remaining angle is smaller. turnDirection is ±1
    /// times the rounded speed over DefaultRotationSpeed, so 720 deg/s gives ±3, and it is 0 once
    /// aligned.
    /// </summary>
    private void TurnAlternative(Vector3 targetDirection, float rotationSpeed, ref int turnDirection)
    {
        targetDirection.y = 0f;
        targetDirection = Vector3.Normalize(targetDirection);

        if (rotationSpeed < 0)
        {
            // Instantaneous turn: ignore trigonometry.
            myTransform.forward = targetDirection;
            turnDirection = 0;
            return;
        }

        int rotationMultiplier = Mathf.RoundToInt(rotationSpeed / DefaultRotationSpeed);
        float angleLeft = Vector3.Angle(myTransform.forward, targetDirection);
        float directionFactor = 1f; // Represents the direction. 1f is counter-clockwise.
        Vector3 normal = Vector3.Cross(myTransform.forward, targetDirection);
        if (normal.y < 0f)
        {
            directionFactor = -1f;
        }
        
        turnDirection = (int)directionFactor;
        float angleToTurn = rotationSpeed * UnityEngine.Time.deltaTime;
        if (angleToTurn > angleLeft)
        {
            myTransform.forward = targetDirection;
            turnDirection = 0;
        }
        else
        {
            Quaternion quaternion = Quaternion.AngleAxis(directionFactor * angleToTurn, Vector3.up);
            myTransform.forward = quaternion * myTransform.forward;
        }

        turnDirection *= rotationMultiplier;
    }

    /// <summary>
    /// When the SetVisible timer expires, commits the wanted state, runs the collected callbacks
    /// with it, and clears both the pending flag and the callbacks.
    /// </summary>
    private void UpdateVisibility()
    {
        if (isUpdatingVisibility)
        {
            float time = UnityEngine.Time.time;
            if (time >= visibilityUpdateEndTime)
            {
                visibilityCurrent = visibilityWanted;

                if (visisibilityUpdateDone != null)
                {
                    visisibilityUpdateDone(visibilityCurrent);
                }

                isUpdatingVisibility = false;
                visisibilityUpdateDone = null;
            }
        }
    }

    /// <summary>
    /// Does nothing until materials have been extracted; UpdateCamouflagedState and ApplyBodyStance
    /// call it again after extraction.
    /// </summary>
    private void SetupCamouflageMaterialState()
    {
        if (materials != null)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                Material material = materials[i];
                if (material != null)
                {
                    if (camouflaged)
                    {
                        material.DisableKeyword(KeywordCamouflageOff);
                        material.EnableKeyword(KeywordCamouflageOn);
                    }
                    else
                    {
                        material.DisableKeyword(KeywordCamouflageOn);
                        material.EnableKeyword(KeywordCamouflageOff);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Receives the committed visibility state when a SetVisible transition ends.
    /// </summary>
    public delegate void VisibilityUpdateDoneDelegate(bool visible);
}
