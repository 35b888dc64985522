/*
 * Builds the on-map visual for a Pillar game entity. Ignite casts the entity, copies its world
 * position and parents the object under its world patch. It adds a circular protection of radius
 * 0.35 around that position to helper content, then instantiates the pillar model through the
 * mapping service. The model's hexagon renderers get the owning empire's color and the area within
 * the largest effect range whose prerequisites the empire meets. The tooltip is pointed at the
 * pillar. Release destroys the model, clears patch and helper content, and invalidates the patch
 * before the positioning service is cleared.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;
using System.Collections;
using UnityEngine;

public class WorldPillar : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling
{
    #region IWorldEntityWithCulling Members

    /// <summary>
    /// Plain stored flag, written and read only through the culling interface.
    /// </summary>
    bool IWorldEntityWithCulling.Visible
    {
        get;
        set;
    }

    /// <summary>
    /// Anchor is one world unit above the transform position.
    /// </summary>
    Vector3 IWorldEntityWithInterfaceConstraintCulling.AnchorPosition
    {
        get
        {
            return this.transform.position + Vector3.up;
        }
    }

    /// <summary>
    /// No preparation is needed, so this always reports true.
    /// </summary>
    bool IWorldEntityWithCulling.PrepareForCulling()
    {
        return true;
    }

    Transform IWorldEntityWithCulling.Transform
    {
        get { return this.Transform; }
    }

    #endregion

    public static string FactionColorShaderParamName = "_FactionColor";
    /// <summary>
    /// Shader property id shared by all pillars; -1 means it has not been resolved yet.
    /// </summary>
    private static int factionColorShaderParamId = -1;
    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentBase;
    private Pillar pillar;
    private GameObject pillarTypeObject;

    private IGlobalPositionningService GlobalPositionningService
    {
        get;
        set;
    }

    private IWorldEntityMappingService WorldEntityMappingService
    {
        get;
        set;
    }

    /// <summary>
    /// Returns the largest Range among effect definitions whose prerequisites hold for the pillar's
    /// empire, or 0 if none qualify or the list is empty. For example, ranges 2 (met), 4 (not met)
    /// and 3 (met) give 3. Needs pillar to be set by Ignite.
    /// </summary>
    public int GetMaximumActiveEffectRange()
    {
        int range = 0;
        for (int i = 0; i < this.pillar.WorldEffectDefinitions.Length; i++)
        {
            WorldEffectDefinition worldEffectDefinition = this.pillar.WorldEffectDefinitions[i];
            if (worldEffectDefinition.CheckPrerequisites(this.pillar.Empire))
            {
                if (worldEffectDefinition.Range > range)
                    range = worldEffectDefinition.Range;
            }
        }
        return range;
    }

    /// <summary>
    /// WorldPosition must be set before Attach, and pillar plus both services before
    /// CreatePillarType. A non-Pillar entity throws before anything is attached.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        yield return base.Ignite(gameEntity, serviceProvider);

        this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
        this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();

        // link simulation object with world entity.
        this.pillar = (gameEntity as Pillar);
        if (this.pillar == null)
        {
            throw new System.InvalidOperationException("The game entity is not a pillar.");
        }
        // init world position.
        this.WorldPosition = this.pillar.WorldPosition;
        // attach to parent transform.
        this.Attach();

        // culling area visualisation
        this.worldEntityHelperContentBase = new WorldEntityHelper.WorldEntityHelperContent();
        // The protection circle is kept in worldEntityHelperContentBase so Release can clear it.
        WorldEntityHelper.AddCircularProtection(this, this.pillar.WorldPosition, 0.35f, this.worldEntityHelperContentBase);

        // init the material.
        this.CreatePillarType();
    }

    /// <summary>
    /// The patch is invalidated while GlobalPositionningService is still set; clearing the service
    /// first would make InvalidatePatch dereference null.
    /// </summary>
    public override void Release()
    {
        base.Release();
        this.DestroyPillarType();
        WorldPatchDependantBehaviour.ClearContentASAP(base.gameObject);
        this.InvalidatePatch();

        if (this.worldEntityHelperContentBase != null)
        {
            this.worldEntityHelperContentBase.Clear();
            this.worldEntityHelperContentBase = null;
        }
        this.pillar = null;
        this.DestroyPillarType();
        this.GlobalPositionningService = null;
    }

    /// <summary>
    /// Flags the patch under the current WorldPosition for recombination, and skips silently when
    /// no patch is found.
    /// </summary>
    public void InvalidatePatch()
    {
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(base.WorldPosition);
        // patch may have been released before.
        if (worldPatch != null)
        {
            worldPatch.Invalidate(CombineFlag.Invalidated);
        }
    }

    /// <summary>
    /// Parents the pillar under its patch and moves it to the 3D position of WorldPosition. A
    /// missing patch only logs, leaving the transform unparented.
    /// </summary>
    private void Attach()
    {
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(base.WorldPosition);
        if (worldPatch == null)
        {
            global::Cyrotor.Diagnostics.LogError("Invalid null world patch for world position '{0}'.", new object[]
            {
                base.WorldPosition.ToString()
            });
            return;
        }

        this.transform.parent = worldPatch.RootedTransform;
        Vector3 position = this.GlobalPositionningService.Get3DPosition(base.WorldPosition);
        this.transform.position = position;
        this.InvalidatePatch();
    }

    private void CreatePillarType()
    {
        // pillar type and cursor placement.
        global::Cyrotor.Diagnostics.Assert(this.pillarTypeObject == null);
        InterpreterContext context = new InterpreterContext(null);
        // The runtime type name is registered, so a subclass would register its own name rather
        // than WorldPillar.
        context.Register("PlacementCursorClass", base.GetType().ToString());
        string name = "AffinityMapping";
        string value = "RageWizards";
        context.Register(name, value);
        context.Register("PillarDefinitionName", this.pillar.PillarDefinition.XmlSerializableName);

        // init pillar type.
        this.pillarTypeObject = this.WorldEntityMappingService.Instantiate(this.pillar, "WorldPillar", context);
        if (this.pillarTypeObject == null)
        {
            global::Cyrotor.Diagnostics.LogError("Invalid null pillar type game object.");
            return;
        }

        // Initialize the material property to handle the color.
        if (factionColorShaderParamId == -1)
        {
            factionColorShaderParamId = Shader.PropertyToID(WorldPillar.FactionColorShaderParamName);
        }

        // associate to caller.
        this.pillarTypeObject.transform.parent = base.transform;
        this.pillarTypeObject.transform.localPosition = Vector3.zero;
        this.pillarTypeObject.transform.localRotation = this.pillarTypeObject.transform.rotation;

        // settings the material color, same as pillar faction color.
        Diagnostics.Assert(this.pillar.Empire != null);
        Color factionColor = this.pillar.Empire.Color;

        // add the faction color to the mat and set the hexagon renderer to render pillar area highlight.
        WorldAreaHexagonRenderer[] renderers = this.pillarTypeObject.GetComponentsInChildren<WorldAreaHexagonRenderer>(true);
        // Inactive child renderers are included, and every one receives the same faction color and
        // effect area.
        if (renderers != null && renderers.Length > 0)
        {
            IGameService gameService = Services.GetService<IGameService>();
            // Returning on a missing service also skips the tooltip setup at the end of this
            // method.
            if (gameService == null) { Diagnostics.LogError("Unable to retrieve gameService"); return; }

            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
            if (worldPositionningService == null) { Diagnostics.LogError("Unable to retrieve worldPositionningService"); return; }

            // The radius is the largest active effect range at creation time; it is not recomputed
            // here if prerequisites change later.
            WorldCircle effectArea = new WorldCircle(this.WorldPosition, GetMaximumActiveEffectRange()); ;
            WorldPosition[] areaPositions = effectArea.GetWorldPositions(worldPositionningService.World.WorldParameters);

            for (int i = 0; i < renderers.Length; i++)
            {
                WorldAreaHexagonRenderer renderer = renderers[i];
                renderer.AddOrReplaceAdditionalMaterialColorProperty(WorldPillar.factionColorShaderParamId, factionColor);
                renderer.SetWorldArea(areaPositions, this.WorldPosition, this.GlobalPositionningService);
                // always visible when other has pillar alive
                renderer.SetMaterialSelectionStatus(true, true, true);
                renderer.SetOnDestroyLaunchAutokillAnimation(2f);
            }
        }

        // update toolTip content.
        CursorTarget cursorTarget = base.GetComponent<CursorTarget>();
        if (cursorTarget != null)
        {
            // Tooltip class comes from the definition's Category and content from its Name, with
            // the pillar itself as context.
            cursorTarget.EditableTooltipClass = (string)this.pillar.PillarDefinition.Category;
            cursorTarget.EditableTooltipContent = (string)this.pillar.PillarDefinition.Name;
            cursorTarget.EditableTooltipContext = this.pillar;
        }
    }

    /// <summary>
    /// Nulls the field after destroying it, so further calls do nothing.
    /// </summary>
    private void DestroyPillarType()
    {
        if (this.pillarTypeObject != null)
        {
            GameObject.DestroyImmediate(this.pillarTypeObject);
            this.pillarTypeObject = null;
        }
    }
}
