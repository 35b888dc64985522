/*
 * Plays named fx from the default fx database on a pawn or battle unit. An fx can be placed at a
 * world position, at an absolute point, at the unit's barycenter, or on a named bone. A name
 * ending in ";stop" stops that fx instead of playing it. Looping fx are remembered by name, so a
 * running loop is not started twice and can later be stopped, rescaled or cleared. Looping fx
 * bound to the unit follow its barycenter every frame. HandleEvent sets the placement fields just
 * before HandleDefaultFx, which reads them through PlayFx and UpdateFxTransform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

using UnityEngine;

using Databases = Cyrotor.Unity.Framework.Databases;

public class Alteration_DefaultFx : Alteration
{
    private readonly StaticString name = new StaticString("Alteration_DefaultFx");

    protected AudioEmitter audioEmitter;
    protected IDatabase<DefaultFxDefinition> defaultFxDatabase;
    protected Vector3 direction;
    /// <summary>
    /// Only looping fx are stored, keyed by base name, so a repeated request for a running loop
    /// reuses its id instead of asking FxService for a new one.
    /// </summary>
    protected Dictionary<StaticString, ulong> loopingFxIds;
    /// <summary>
    /// Placement input written by HandleEvent just before each play; it stays until the next event
    /// overwrites it.
    /// </summary>
    protected WorldPosition worldPosition;
    protected Vector3 absolutePosition;
    /// <summary>
    /// Takes precedence over worldPosition in UpdateFxTransform, and is reset to false by every
    /// default fx event.
    /// </summary>
    protected bool useAbsolutePosition;
    /// <summary>
    /// Transforms of looping fx bound to the battle unit; Update snaps each one to the barycenter
    /// dummy.
    /// </summary>
    private List<Transform> linkedToUnitFxTransforms;

    public override StaticString Name { get { return this.name; } }

    public WorldBattleUnit WorldBattleUnit { get; set; }

    public WorldPawn WorldPawn { get; set; }

    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Name)
        {
            // The event comes in two forms: name, world position and direction with three or more
            // parameters, or name alone. The name-only form sets worldPosition to Invalid, which
            // places the fx on the unit or on a bone.
            this.useAbsolutePosition = false;
            if (parameters.Length >= 3)
            {
                this.worldPosition = (WorldPosition)parameters[1];
                this.direction = (Vector3)parameters[2];
                if (parameters[0] is string)
                {
                    this.HandleDefaultFx(new StaticString((string)parameters[0]));
                }
                else if (parameters[0] is StaticString)
                {
                    this.HandleDefaultFx((StaticString)parameters[0]);
                }
            }
            else if (parameters.Length >= 1)
            {
                this.worldPosition = WorldPosition.Invalid;
                if (parameters[0] is string)
                {
                    this.HandleDefaultFx(new StaticString((string)parameters[0]));
                }
                else if (parameters[0] is StaticString)
                {
                    this.HandleDefaultFx((StaticString)parameters[0]);
                }
            }
            // Returns Stop for its own event in every case, even when there are no parameters or
            // the name is neither a string nor a StaticString.
            return Response.Stop;
        }

        if (eventName == Alteration.Events.StopAllFx)
        {
            this.StopAllFxs();
        }
        else if (eventName == Alteration.Events.UnitPositionChanged)
        {
            // Without a Vector3 argument the difference is zero, so linked fx do not move.
            Vector3 difference = Vector3.zero;
            if (parameters.Length >= 1 && parameters[0] is Vector3)
            {
                difference = (Vector3)parameters[0];
            }
            this.TranslateLinkedToUnitFx(difference);
        }
        else if (eventName == Alteration.Events.PawnAnimatorSpeedScaleChange)
        {
            if (parameters.Length >= 1 && parameters[0] is float)
            {
                this.ScaleSpeedOfAllFxs((float)parameters[0]);
            }
        }
        else if (eventName == Alteration.Events.AlterationDefaultFxAbsolutePos && parameters.Length >= 2)
        {
            // The absolute-position form forces the direction to forward. It leaves worldPosition
            // as it was, which does not matter because useAbsolutePosition is checked first.
            this.useAbsolutePosition = true;
            this.absolutePosition = (Vector3)parameters[1];
            this.direction = Vector3.forward;
            if (parameters[0] is string)
            {
                this.HandleDefaultFx(new StaticString((string)parameters[0]));
            }
            else if (parameters[0] is StaticString)
            {
                this.HandleDefaultFx((StaticString)parameters[0]);
            }
        }
        return Response.Pass;
    }

    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();

        this.WorldBattleUnit = base.GetComponent<WorldBattleUnit>();
        this.WorldPawn = base.GetComponent<WorldPawn>();
        this.audioEmitter = base.GetComponent<AudioEmitter>();
    }

    public override void OnDisable()
    {
        // Stops and forgets the remembered loops, so if the object is enabled again, loop requests
        // start fresh ids.
        this.StopAllFxs();
    }

    protected override void Awake()
    {
        base.Awake();
        // StopAllFxs and ScaleSpeedOfAllFxs check loopingFxIds for null, so calling them before
        // Awake does nothing.
        this.loopingFxIds = new Dictionary<StaticString, ulong>();
        this.defaultFxDatabase = Databases.GetDatabase<DefaultFxDefinition>(true);
        this.linkedToUnitFxTransforms = new List<Transform>();
    }

    protected void HandleDefaultFx(StaticString currentStaticFxName)
    {
        // Only the text after the last ';' is compared with "stop", and only the text before the
        // first ';' is the fx name. So "Spark;stop" stops "Spark", and "Spark;x" plays "Spark".
        bool stopLoopingFx = false;
        string fxNameWithTag = currentStaticFxName.ToString();
        if (fxNameWithTag.Contains(';'))
        {
            string[] array = currentStaticFxName.ToString().Split(';');
            stopLoopingFx = array.Last().Equals("stop");
            currentStaticFxName = new StaticString(array.First());
        }

        DefaultFxDefinition definition;
        this.defaultFxDatabase.TryGetValue(currentStaticFxName, out definition);
        // An fx name missing from the database does nothing.
        if (definition != null)
        {
            ulong fxId = 0UL;
            // A running loop keeps its stored id; otherwise FxService hands out an id, and 0 means
            // none was given.
            if (!this.loopingFxIds.TryGetValue(currentStaticFxName, out fxId))
            {
                fxId = FxService.Get(currentStaticFxName, this.audioEmitter);
            }

            if (fxId != 0UL)
            {
                if (stopLoopingFx)
                {
                    if (FxService.IsLooping(fxId))
                    {
                        // The loop is forgotten, and its transform stops following the unit,
                        // before it is stopped.
                        if (this.loopingFxIds.ContainsValue(fxId))
                        {
                            this.loopingFxIds.Remove(currentStaticFxName);
                        }
                        Transform fxTransform;
                        if (FxService.TryGetTransform(fxId, out fxTransform))
                        {
                            this.linkedToUnitFxTransforms.Remove(fxTransform);
                        }
                    }
                    // Stop is sent whether or not the fx is looping.
                    FxService.Stop(fxId);
                }
                else if (FxService.IsLooping(fxId))
                {
                    // A loop that is already remembered is not played again; a new loop is stored
                    // first and then played.
                    if (!this.loopingFxIds.ContainsValue(fxId))
                    {
                        this.loopingFxIds.Add(currentStaticFxName, fxId);
                        this.PlayFx(definition, fxId);
                    }
                }
                else
                {
                    this.PlayFx(definition, fxId);
                }
            }
        }
    }

    /// <summary>
    /// Places the fx when it has a transform, works out the sound event name and the speed, then
    /// plays it. The speed is the pawn's animator scale if there is a pawn, otherwise the battle
    /// unit's SpeedScaleFactor, otherwise 1.
    /// </summary>
    protected void PlayFx(DefaultFxDefinition currentFx, ulong fxId)
    {
        Transform currentFxTransform;
        if (FxService.TryGetTransform(fxId, out currentFxTransform))
        {
            this.UpdateFxTransform(currentFx, fxId, ref currentFxTransform);
        }

        // Compute sound event according to the unit audio id
        string eventName = currentFx.SoundEventName;
        float animatorSpeedScale = 1.0f;

        // Simple solution to compute animator speedscale of fxs
        if (this.WorldPawn != null)
        {
            animatorSpeedScale = this.WorldPawn.AnimatorSpeedScale;
        }
        else if (this.WorldBattleUnit != null)
        {
            animatorSpeedScale = this.WorldBattleUnit.SpeedScaleFactor;
        }

        // The sound name's "$(UnitMainSlotItemAudioID)" placeholder is replaced by the AudioID of
        // the item in the pawn slot named by ReferenceUnitMainSlotName. The item name is the part
        // before the first item separator. An unknown item, or one with no AudioID, gives
        // "Default", so "Swing_$(UnitMainSlotItemAudioID)" becomes "Swing_Default".
        if (this.WorldPawn != null && !string.IsNullOrEmpty(currentFx.ReferenceUnitMainSlotName))
        {
            var audioId = "Default";
            var unitEquipmentSetSlot = WorldPawn.Unit.UnitDesign.UnitEquipmentSet.Slots.FirstOrDefault((UnitEquipmentSet.Slot slot) => slot.Name == currentFx.ReferenceUnitMainSlotName);
            ItemDefinition itemDefinition;
            var itemDatabase = Databases.GetDatabase<ItemDefinition>(false);
            var itemName = (StaticString)unitEquipmentSetSlot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];

            Diagnostics.Assert(itemDatabase != null);

            if (itemDatabase.TryGetValue(itemName, out itemDefinition))
            {
                Diagnostics.Assert(itemDefinition != null);
                if (!string.IsNullOrEmpty(itemDefinition.AudioID))
                {
                    audioId = itemDefinition.AudioID;
                }
            }

            eventName = currentFx.SoundEventName.Replace("$(UnitMainSlotItemAudioID)", audioId);
        }

        // The name is sent to FxService only when the placeholder actually changed it.
        if (eventName != currentFx.SoundEventName)
        {
            FxService.SetSoundEventName(fxId, eventName);
        }

        FxService.Play(fxId, animatorSpeedScale);
    }

    protected override IEnumerator Start()
    {
        // Repeats the component lookups from OnAlterationAdded after base Start finishes, so the
        // fields reflect the components present at that point.
        yield return base.Start();
        this.WorldBattleUnit = base.GetComponent<WorldBattleUnit>();
        this.WorldPawn = base.GetComponent<WorldPawn>();
        this.audioEmitter = base.GetComponent<AudioEmitter>();
    }

    /// <summary>
    /// Placement order: absolute point first, then world position, then the battle unit's
    /// barycenter, then the bone named by the definition. Each later case applies only when the
    /// earlier ones do not.
    /// </summary>
    protected void UpdateFxTransform(DefaultFxDefinition currentFx, ulong fxId, ref Transform fxTransform)
    {
        if (useAbsolutePosition)
        {
            if (this.WorldPawn != null)
            {
                // The fx is parented to the pawn or unit so that it moves with it; the absolute
                // point is then set in world space.
                fxTransform.parent = this.WorldPawn.transform;
            }
            else if (this.WorldBattleUnit != null)
            {
                fxTransform.parent = this.WorldBattleUnit.transform;
            }

            fxTransform.position = this.absolutePosition;
            fxTransform.forward = this.direction;
        }
        else if (this.worldPosition != WorldPosition.Invalid)
        {
            // With no position service, or no world patch at that position, the fx stays where
            // FxService put it.
            if (this.positionService != null)
            {
                WorldPatch fxParent = this.positionService.GetWorldPatch(this.worldPosition);
                if (fxParent != null)
                {
                    fxTransform.parent = fxParent.transform;
                    fxTransform.position = this.positionService.Get3DPosition(this.worldPosition);
                    fxTransform.forward = this.direction;
                }
            }
        }
        else if (this.WorldBattleUnit != null)
        {
            fxTransform.position = this.WorldBattleUnit.PawnBarycenterDummy.transform.position;
            if (currentFx.StartWithBoneOrientation)
            {
                fxTransform.forward = this.WorldBattleUnit.PawnBarycenterDummy.transform.forward;
            }
            // A bound fx is parented to the unit and snapped to the barycenter. Only looping ones
            // are tracked, so that Update keeps them on the moving dummy.
            if (currentFx.BindToBone)
            {
                fxTransform.parent = this.WorldBattleUnit.transform;
                fxTransform.position = this.WorldBattleUnit.PawnBarycenterDummy.transform.position;
                if (!currentFx.StartWithBoneOrientation)
                {
                    // When a bound fx does not start with the bone's orientation, its rotation is
                    // reset to identity.
                    fxTransform.rotation = Quaternion.identity;
                }
                if (FxService.IsLooping(fxId))
                {
                    this.linkedToUnitFxTransforms.Add(fxTransform);
                }
            }
            else
            {
                // An unbound fx is parented to the world patch under the barycenter, so it stays
                // in the world instead of following the unit.
                if (this.positionService != null)
                {
                    WorldPatch fxParent = this.positionService.GetWorldPatch(this.positionService.GetWorldPosition(fxTransform.position));
                    if (fxParent != null)
                    {
                        fxTransform.parent = fxParent.transform;
                    }
                }
            }
        }
        else
        {
            // Used for objects without a battle unit. If the named bone is not found, the fx keeps
            // its current placement.
            Transform unitTransform = base.gameObject.transform.Search(currentFx.ReferenceBoneName);
            if (unitTransform != null)
            {
                fxTransform.position = unitTransform.position;
                if (currentFx.StartWithBoneOrientation)
                {
                    fxTransform.eulerAngles = unitTransform.eulerAngles;
                }
                if (currentFx.BindToBone)
                {
                    // Zeroing the local position and angles snaps the fx exactly onto the bone and
                    // its orientation, whatever StartWithBoneOrientation says.
                    fxTransform.parent = unitTransform;
                    fxTransform.localPosition = Vector3.zero;
                    fxTransform.localEulerAngles = Vector3.zero;
                }
                else
                {
                    if (this.positionService != null)
                    {
                        WorldPatch fxParent = this.positionService.GetWorldPatch(this.positionService.GetWorldPosition(unitTransform.position));
                        if (fxParent != null)
                        {
                            fxTransform.parent = fxParent.transform;
                        }
                    }
                }
            }
        }
    }

    protected void ScaleSpeedOfAllFxs(float speedScale)
    {
        if (this.loopingFxIds == null)
        {
            return;
        }

        // Only remembered loops are rescaled; one-shot fx keep the speed they were played with.
        foreach (KeyValuePair<StaticString, ulong> keyValuePair in this.loopingFxIds)
        {
            FxService.ScaleSpeed(keyValuePair.Value, speedScale);
        }
    }

    protected void StopAllFxs()
    {
        if (this.loopingFxIds == null)
        {
            return;
        }

        foreach (KeyValuePair<StaticString, ulong> keyValuePair in this.loopingFxIds)
        {
            FxService.Stop(keyValuePair.Value);
        }
        // The collections are cleared after the loop, because changing a dictionary during foreach
        // would throw.
        this.loopingFxIds.Clear();
        this.linkedToUnitFxTransforms.Clear();
    }

    protected void Update()
    {
        if (this.linkedToUnitFxTransforms.Count > 0)
        {
            this.UpdateLinkedToUnitFx();
        }
    }

    private void TranslateLinkedToUnitFx(Vector3 difference)
    {
        for (int i = 0; i < this.linkedToUnitFxTransforms.Count; i++)
        {
            // Each linked fx is moved by the negative of the reported difference.
            this.linkedToUnitFxTransforms[i].position -= difference;
        }
    }

    private void UpdateLinkedToUnitFx()
    {
        if (this.WorldBattleUnit != null)
        {
            // Overwrites each linked fx position with the barycenter every frame, and only when a
            // battle unit is present.
            for (int i = 0; i < this.linkedToUnitFxTransforms.Count; i++)
            {
                this.linkedToUnitFxTransforms[i].position = this.WorldBattleUnit.PawnBarycenterDummy.transform.position;
            }
        }
    }
}
