/*
 * Draws a unit's battle health display: a life bar whose health and armor fill are sent to shaders
 * through a material property block, icon meshes whose icon choice is written as pixels into a
 * block of a shared encoding texture, and floating number pop-ups for each health or armor change.
 * Callers push values through the Set and Change methods, which update a StatusVariationAnimation
 * and resend the shader vectors. Alteration names are kept in two parallel lists that
 * UpdateStatusIcons turns into icon pixels. Awake must run first: it caches shader ids, allocates
 * the texture block, builds or reuses the shared icon meshes and creates the pop-up list.
 * LateUpdate then advances the animations, fades the display in and out, expires timed alterations
 * and issues the draw calls, and OnDestroy returns the texture block and pop-up meshes.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Hx.Geometry;
using UnityEngine;
using Mesh = UnityEngine.Mesh;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

/// <summary>
/// The MeshFilter is required because Awake takes its sharedMesh as the life bar geometry and
/// asserts that the filter exists.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class BattleHealthStatus : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Built lazily on the first moral update and shared by all instances; each array has seven
    /// entries indexed by the rounded absolute moral, holding "BattleMoral0".."BattleMoral6" and
    /// their negated forms.
    /// </summary>
    private static string[] moralStatusMappingName;
    private static string[] negativeMoralStatusMappingName;
    /// <summary>
    /// Scratch lists shared by every instance: one UpdateStatusIcons call fills them, writes the
    /// pixels and clears them again, so they are expected to be empty on entry, as asserted there.
    /// </summary>
    private static List<BattleFeedbackMapping> leftSideIcons;
    private static List<BattleFeedbackMapping> rightSideIcons;
    private static List<BattleFeedbackMapping> upSideIcons;
    private static List<BattleFeedbackMapping> groundSideIcons;

    /// <summary>
    /// Decay rate of the gap between displayed and real value: each frame the gap is multiplied by
    /// exp(-2·dt), so about 86% of a gap closes in one second (exp(-2) ≈ 0.135).
    /// </summary>
    private static float healthProportionAnimationSpeedFactor = 2f;
    /// <summary>
    /// Follow rate of the smoothed icon position; with dt 0.02 the remaining gap is multiplied by
    /// exp(-0.16) ≈ 0.85 each frame.
    /// </summary>
    private static float snappedPositionInMotionSpeedFactor = 8f;
    /// <summary>
    /// Largest change of currentShowStatus per second, so a full fade from 0 to 1 or back takes two
    /// seconds.
    /// </summary>
    private static float fadeOutInPerSecond = 0.5f;
    /// <summary>
    /// Decay rate of the hit highlight; a highlight of 1 falls below 0.01 after about 2.3 s, since
    /// exp(-2·2.3) ≈ 0.01.
    /// </summary>
    private static float enhanceVisibilityFadeOutSpeedFactor = 2f;
    /// <summary>
    /// The bar only starts draining once the highlight is below this value, and the display's
    /// fade-out is held while either bar's highlight is above it.
    /// </summary>
    private static float maxEnhanceVisibilityValueToStartHealthAnimation = 0.01f;
    private static string statusShaderParamName = "_Status";
    /// <summary>
    /// Each shader id starts at -1 as a "not looked up" marker; the first Awake of any instance
    /// resolves all five together, testing only the status id.
    /// </summary>
    private static int statusShaderParamId = -1;
    private static string armorStatusShaderParamName = "_ArmorStatus";
    private static int armorStatusShaderParamId = -1;
    private static string colorShaderParamName = "_Color";
    private static int colorShaderParamId = -1;
    private static string mainTexShaderParamName = "_MainTex";
    private static int mainTexShaderParamId = -1;
    private static string allocatedBlockInfoParamName = "_AllocatedBlockInfo";
    private static int allocatedBlockInfoParamId = -1;

    private IGlobalPositionningService globalPositionningService;

    [SerializeField]
    private Material[] materials;

    [SerializeField]
    private Material iconsMaterial;

    [SerializeField]
    private Material groundIconsMaterial;

    [SerializeField]
    private AgeFont ageFont;

    [SerializeField]
    private Material lifeAnimationMaterial;

    [SerializeField]
    private Material[] positiveLifeAnimationMaterials;

    [SerializeField]
    private Material[] negativeLifeAnimationMaterials;

    [SerializeField]
    private float textSize;

    [SerializeField]
    private float positiveTextVerticalOffset;

    [SerializeField]
    private float negativeTextVerticalOffset;

    [SerializeField]
    private Vector3 lifeAnimationPositionOffset;

    [SerializeField]
    private bool verbose;

    /// <summary>
    /// Shared mesh from the MeshFilter, drawn once per entry of materials.
    /// </summary>
    private Mesh lifeBarMesh;
    /// <summary>
    /// Raw anchor from SetPosition; snappedPosition is that anchor passed through the positioning
    /// service, and snappedPositionInMotion is a smoothed copy that trails it and places the low
    /// and ground icons.
    /// </summary>
    private Vector3 position;
    private Vector3 snappedPosition;
    private Vector3 snappedPositionInMotion;
    /// <summary>
    /// False until the first SetPosition, which seeds the smoothed position so it does not glide in
    /// from the origin.
    /// </summary>
    private bool snappedPositionInMotionSetted;
    private Mesh iconStatusLowMesh;
    private Mesh iconStatusHighMesh;
    private Mesh iconStatusGroundMesh;
    /// <summary>
    /// These are struct fields, so calling their methods mutates the stored values in place.
    /// </summary>
    private StatusVariationAnimation healthVariationAnimation;
    private StatusVariationAnimation armorVariationAnimation;
    private StatusVariationAnimation moralVariationAnimation;
    private EncodingTextureManager encodingTextureManager;
    /// <summary>
    /// X is the base pixel index of this instance's block in EncodingTextureContent and Y is used
    /// as the row stride; X below 0 means no block, and UpdateStatusIcons then writes nothing.
    /// </summary>
    private Int2 allocatedBlock;
    /// <summary>
    /// The alpha actually sent to shaders; showStatus is the target set by Show/HideWithAnimation,
    /// and LateUpdate moves this value toward it at a capped rate.
    /// </summary>
    private float currentShowStatus;
    private float showStatus;
    /// <summary>
    /// Earliest end date among the current alterations; LateUpdate rebuilds the icons only after
    /// Time.time passes it.
    /// </summary>
    private float nextOutOfDateStatus;
    /// <summary>
    /// Accumulated by the hit-info methods and rounded to pick a pop-up material.
    /// </summary>
    private float attackingHitInfo;
    private Color factionColor;
    private Camera gameCamera;
    private MaterialPropertyBlock materialPropertyBlock;
    private MaterialPropertyBlock lifeAnimationMaterialPropertyBlock;
    /// <summary>
    /// Parallel lists: alterations[i] expires at alterationEndDates[i]; every add and remove
    /// touches both, so their counts stay equal, as the asserts check.
    /// </summary>
    private List<string> alterations;
    private List<float> alterationEndDates;
    /// <summary>
    /// Created in Awake; a Change call made before Awake would find it null.
    /// </summary>
    private List<HealthVariationAnimation> variationAnimations;
    private IDatabase<BattleFeedbackMapping> battleFeedbackMappingDatabase;
    /// <summary>
    /// Kept so the next DisplayAltitudeBonus call can remove the alteration this one added.
    /// </summary>
    private bool altitudeDifferenceVisible;
    private float altitudeDifference;

    [SerializeField]
    private float lifeAnimationBackgroundSize = 1f;

    [SerializeField]
    private float fullLifeAnimationSize = 1f;

    public BattleHealthStatus()
    {
        // All three values start at 1 out of a maximum of 1 until the Set methods are called;
        // moral gets a maximum of 16.
        this.lifeAnimationPositionOffset = Vector3.zero;
        this.healthVariationAnimation = new StatusVariationAnimation(this.verbose, "health");
        this.armorVariationAnimation = new StatusVariationAnimation(this.verbose, "armor");
        this.moralVariationAnimation = new StatusVariationAnimation(this.verbose, "moral");
        this.moralVariationAnimation.SetMaxValue(16f);
        this.alterations = new List<string>();
        this.alterationEndDates = new List<float>();
    }

    public void SetMaxHealth(float maxHealth)
    {
        // The maximum must be positive because every bar ratio divides by it; the current value is
        // not rescaled.
        Diagnostics.Assert(maxHealth > 0f);
        this.healthVariationAnimation.SetMaxValue(maxHealth);
        this.UpdateMaterialPropertyBlock();
    }

    public void SetCurrentHealth(float currentHealth)
    {
        // Sets displayed and target together, so the bar jumps straight to the value with no drain
        // animation and no highlight.
        this.healthVariationAnimation.SetCurrentValue(currentHealth);
        this.UpdateMaterialPropertyBlock();
    }

    /// <summary>
    /// The pop-up is built before ChangeValue because it needs the pre-change value; for example,
    /// current 80 with delta -25 gives a pop-up going from 80 to 55 that reads "-25".
    /// </summary>
    public void ChangeHealth(float healthDelta, bool critical)
    {
        // Math.Round rounds halves to even by default, so 1.6 gives 2 and 2.5 also gives 2.
        int quality = (int)Math.Round(this.attackingHitInfo);
        this.variationAnimations.Add(new HealthVariationAnimation(
            this.ageFont,
            this.healthVariationAnimation.CurrentValue,
            this.healthVariationAnimation.CurrentValue + healthDelta,
            this.healthVariationAnimation.MaxValue,
            quality,
            this.textSize,
            (healthDelta > 0f) ? this.positiveTextVerticalOffset : this.negativeTextVerticalOffset,
            this.lifeAnimationBackgroundSize,
            this.fullLifeAnimationSize,
            this.lifeAnimationPositionOffset));
        // Only the target moves and the highlight rises; the displayed value catches up during
        // LateUpdate.
        this.healthVariationAnimation.ChangeValue(healthDelta, critical);
        this.UpdateMaterialPropertyBlock();
    }

    public void SetCurrentMoral(float moral)
    {
        // Moral has no bar; the moral icon pixel is rewritten at once.
        this.moralVariationAnimation.SetCurrentValue(moral);
        this.UpdateMoralStatus();
    }

    public void ChangeMoral(float moralDelta, bool critical)
    {
        this.moralVariationAnimation.ChangeValue(moralDelta, critical);
        this.UpdateMoralStatus();
    }

    public void SetMaxArmor(float maxArmor)
    {
        Diagnostics.Assert(maxArmor >= 0f);
        // Zero armor passes the assert but is stored as 0.01, because SetMaxValue asserts a
        // positive maximum and the bar divides by it.
        this.armorVariationAnimation.SetMaxValue(Math.Max(0.01f, maxArmor));
        this.UpdateMaterialPropertyBlock();
    }

    public void SetCurrentArmor(float currentArmor)
    {
        this.armorVariationAnimation.SetCurrentValue(currentArmor);
        this.UpdateMaterialPropertyBlock();
    }

    public void ChangeArmor(float armorDelta, bool critical)
    {
        // Armor pop-ups use a combined scale that sits on top of full health: with max health 100,
        // armor 30 of 50 and delta -10, the pop-up goes from 130 to 120 over a maximum of 150.
        float previousValue = this.armorVariationAnimation.CurrentValue + this.healthVariationAnimation.MaxValue;
        float maxValue = this.armorVariationAnimation.MaxValue + this.healthVariationAnimation.MaxValue;
        if (GameManager.Preferences.GameGraphicSettings.ShowOnlyRemainingArmor)
        {
            // In this mode the pre-hit total becomes the full scale, so the example above uses 130
            // as the maximum instead of 150.
            maxValue = previousValue;
        }

        int quality = (int)Math.Round(this.attackingHitInfo);
        this.variationAnimations.Add(new HealthVariationAnimation(
            this.ageFont,
            previousValue,
            previousValue + armorDelta,
            maxValue,
            quality,
            this.textSize,
            (armorDelta > 0f) ? this.positiveTextVerticalOffset : this.negativeTextVerticalOffset,
            this.lifeAnimationBackgroundSize,
            this.fullLifeAnimationSize,
            this.lifeAnimationPositionOffset));
        this.armorVariationAnimation.ChangeValue(armorDelta, critical);
        this.UpdateMaterialPropertyBlock();
    }

    public void SetCurrentAttackingHitInfo(float attackingHitInfo)
    {
        // Replaces the accumulated value used for pop-up material choice; ChangeAttackingHitInfo
        // adds to it instead.
        this.attackingHitInfo = attackingHitInfo;
    }

    public void ChangeAttackingHitInfo(float attackingHitInfoDelta)
    {
        this.attackingHitInfo += attackingHitInfoDelta;
    }

    public void SetFactionColor(Color factionColor)
    {
        this.factionColor = factionColor;
    }

    public void DisplayAltitudeBonus(bool visible, float altitudeDifference)
    {
        // The alteration added by the previous call is removed using the stored sign before the
        // new one is added, so this method keeps at most one of its own altitude entries; a zero
        // difference counts as AltitudeDown.
        if (this.altitudeDifferenceVisible)
        {
            if (this.altitudeDifference > 0f)
            {
                this.AddRemoveAlteration("AltitudeUp", false, -1f, true);
            }
            else
            {
                this.AddRemoveAlteration("AltitudeDown", false, -1f, true);
            }
        }

        this.altitudeDifferenceVisible = visible;
        this.altitudeDifference = altitudeDifference;
        if (this.altitudeDifferenceVisible)
        {
            if (this.altitudeDifference > 0f)
            {
                this.AddRemoveAlteration("AltitudeUp", true, -1f, true);
            }
            else
            {
                this.AddRemoveAlteration("AltitudeDown", true, -1f, true);
            }
        }
    }

    /// <summary>
    /// Each call ends in UpdateStatusIcons, so icon pixels reflect the change immediately.
    /// </summary>
    public void AddRemoveAlteration(string alterationName, bool add, float duration = -1f, bool isCumulable = true)
    {
        Diagnostics.Assert(this.alterations.Count == this.alterationEndDates.Count);
        if (add)
        {
            if (this.verbose)
            {
                Diagnostics.Log("BattleHealthStatus.Added {0} duration {1}", new object[] { alterationName, duration });
            }

            // A duration of zero or less gives an end date of float.MaxValue, so the entry never
            // expires by time and must be removed explicitly.
            float endDate = (duration > 0f) ? (Time.time + duration) : float.MaxValue;
            // Cumulable names are appended even when already present, and each copy needs its own
            // removal; non-cumulable names refresh the end date of the existing entry instead.
            if (isCumulable)
            {
                this.alterations.Add(alterationName);
                this.alterationEndDates.Add(endDate);
            }
            else
            {
                int index = this.alterations.IndexOf(alterationName);
                if (index < 0)
                {
                    this.alterations.Add(alterationName);
                    this.alterationEndDates.Add(endDate);
                }
                else
                {
                    this.alterationEndDates[index] = endDate;
                }
            }
        }
        else
        {
            // Removal deletes only the first matching entry; an unknown name logs a warning but
            // still refreshes the icons.
            int index = this.alterations.IndexOf(alterationName);
            if (index >= 0)
            {
                if (this.verbose)
                {
                    Diagnostics.Log("BattleHealthStatus.Removed {0}", new object[] { alterationName });
                }

                this.alterations.RemoveAt(index);
                this.alterationEndDates.RemoveAt(index);
            }
            else
            {
                Diagnostics.LogWarning("BattleHealthStatus.Removed ignored {0}", new object[] { alterationName });
            }
        }

        Diagnostics.Assert(this.alterations.Count == this.alterationEndDates.Count);
        this.UpdateStatusIcons();
    }

    public void SetPosition(Vector3 position)
    {
        // Moves whose squared length is at most float.Epsilon are ignored, which also skips the
        // two positioning service calls.
        float sqrDistance = (position - this.position).sqrMagnitude;
        if (sqrDistance <= float.Epsilon)
        {
            return;
        }

        this.position = position;
        // The round trip through a world position and back gives the snapped location used by the
        // low and ground icons.
        this.snappedPosition = this.globalPositionningService.Get3DPosition(this.globalPositionningService.GetWorldPosition(position));
        if (!this.snappedPositionInMotionSetted)
        {
            this.snappedPositionInMotion = this.snappedPosition;
            this.snappedPositionInMotionSetted = true;
        }
    }

    public void ShowWithAnimation()
    {
        // Only the target changes; LateUpdate moves currentShowStatus toward it at
        // fadeOutInPerSecond.
        this.showStatus = 1f;
    }

    public void HideWithAnimation()
    {
        this.showStatus = 0f;
    }

    public void OnDestroy()
    {
        // The block is freed only while the texture content exists; resetting it to (-1,-1) makes
        // any later UpdateStatusIcons call return before writing.
        if (this.encodingTextureManager != null)
        {
            if (this.encodingTextureManager.EncodingTextureContent != null)
            {
                this.encodingTextureManager.FreeBlock(this.allocatedBlock);
            }

            this.encodingTextureManager = null;
            this.allocatedBlock = new Int2(-1, -1);
        }

        // Icon meshes are shared by name with other instances through the encoding texture
        // manager, so they are only dropped here, not released.
        if (this.iconStatusLowMesh != null)
        {
            this.iconStatusLowMesh = null;
        }

        if (this.iconStatusHighMesh != null)
        {
            this.iconStatusHighMesh = null;
        }

        if (this.iconStatusGroundMesh != null)
        {
            this.iconStatusGroundMesh = null;
        }

        // Pop-up meshes belong to this instance and go back to the graphic object pool.
        if (this.variationAnimations != null)
        {
            for (int index = 0; index < this.variationAnimations.Count; index++)
            {
                this.variationAnimations[index].ClearContent();
            }

            this.variationAnimations.Clear();
        }

        this.battleFeedbackMappingDatabase = null;
        this.globalPositionningService = null;
    }

    public void LateUpdate()
    {
        float time = Time.time;
        // Rebuilding here drops alterations whose end date has passed and refreshes the icon
        // pixels.
        if (time > this.nextOutOfDateStatus)
        {
            this.UpdateStatusIcons();
        }

        float deltaTime = Time.deltaTime;
        // Each Update returns true while its value or highlight is still moving.
        bool healthChanged = this.healthVariationAnimation.Update(deltaTime);
        bool armorChanged = this.armorVariationAnimation.Update(deltaTime);
        bool moralChanged = this.moralVariationAnimation.Update(deltaTime);
        float speedFactor = snappedPositionInMotionSpeedFactor;
        // Lerp from the target toward the old value with weight exp(-8·dt), so with dt 0.02 about
        // 15% of the remaining distance is covered each frame.
        this.snappedPositionInMotion = Vector3.Lerp(this.snappedPosition, this.snappedPositionInMotion, (float)Math.Exp(-speedFactor * deltaTime));

        // The fade step and shader refresh run only when something changed, and resending the
        // vectors here is what carries the draining bar to the GPU.
        if (healthChanged || armorChanged || this.currentShowStatus != this.showStatus)
        {
            bool enhancingVisibility = this.healthVariationAnimation.EnhanceVisibilityStatus > maxEnhanceVisibilityValueToStartHealthAnimation
                || this.armorVariationAnimation.EnhanceVisibilityStatus > maxEnhanceVisibilityValueToStartHealthAnimation;
            float step = fadeOutInPerSecond * deltaTime;
            // With dt 0.02 the step is 0.01: fading from 0.5 toward 0 gives 0.49, but while a bar
            // is highlighted the minimum stays 0.5, so the fade-out waits until the highlight
            // drops.
            float minimum = this.currentShowStatus - (enhancingVisibility ? 0f : step);
            float maximum = this.currentShowStatus + step;
            this.currentShowStatus = Math.Max(minimum, Math.Min(maximum, this.showStatus));
            this.UpdateMaterialPropertyBlock();
        }

        if (moralChanged)
        {
            this.UpdateMoralStatus();
        }

        Camera camera = this.gameCamera;
        // While fully hidden only the pop-ups are drawn.
        if (this.currentShowStatus > 0f)
        {
            Diagnostics.Assert(this.lifeBarMesh != null);
            // The transform's local position, rotation and scale act as an offset, and the whole
            // is translated to position rather than following the transform's parent.
            Matrix4x4 localMatrix = Matrix4x4.TRS(base.transform.localPosition, base.transform.localRotation, base.transform.localScale);
            Matrix4x4 positionMatrix = Matrix4x4.TRS(this.position, Quaternion.identity, Vector3.one);
            Matrix4x4 matrix = positionMatrix * localMatrix;
            for (int index = 0; index < this.materials.Length; index++)
            {
                // Passing the game camera limits the draw to that camera; shadows are neither cast
                // nor received.
                Graphics.DrawMesh(this.lifeBarMesh, matrix, this.materials[index], 0, camera, 0, this.materialPropertyBlock, false, false);
            }

            Graphics.DrawMesh(this.iconStatusHighMesh, matrix, this.iconsMaterial, 0, camera, 0, this.materialPropertyBlock, false, false);
            // Low and ground icons use the smoothed snapped position with no rotation or scale.
            Matrix4x4 snappedMatrix = Matrix4x4.TRS(this.snappedPositionInMotion, Quaternion.identity, Vector3.one);
            Graphics.DrawMesh(this.iconStatusLowMesh, snappedMatrix, this.iconsMaterial, 0, camera, 0, this.materialPropertyBlock, false, false);
            Graphics.DrawMesh(this.iconStatusGroundMesh, snappedMatrix, this.groundIconsMaterial, 0, camera, 0, this.materialPropertyBlock, false, false);
        }

        // Running sum of pop-up widths, so each pop-up is shifted right by the widths of the ones
        // before it.
        float currentTranslateX = 0f;
        int animationIndex = 0;
        while (animationIndex < this.variationAnimations.Count)
        {
            Matrix4x4 localMatrix = Matrix4x4.TRS(base.transform.localPosition, base.transform.localRotation, base.transform.localScale);
            Matrix4x4 positionMatrix = Matrix4x4.TRS(this.position, Quaternion.identity, Vector3.one);
            Matrix4x4 matrix = positionMatrix * localMatrix;
            HealthVariationAnimation animation = this.variationAnimations[animationIndex];
            Material material = this.lifeAnimationMaterial;
            // Zero variation counts as positive; quality is clamped to the array, so quality 5
            // with three materials uses index 2 and a negative quality uses index 0.
            if (this.variationAnimations[animationIndex].HealthVariation >= 0f)
            {
                int materialIndex = Math.Max(0, Math.Min(this.positiveLifeAnimationMaterials.Length - 1, this.variationAnimations[animationIndex].Quality));
                material = this.positiveLifeAnimationMaterials[materialIndex];
            }
            else
            {
                int materialIndex = Math.Max(0, Math.Min(this.negativeLifeAnimationMaterials.Length - 1, this.variationAnimations[animationIndex].Quality));
                material = this.negativeLifeAnimationMaterials[materialIndex];
            }

            bool alive = animation.Update(material, matrix, deltaTime, this.lifeAnimationMaterialPropertyBlock, camera, this.currentShowStatus, ref currentTranslateX);
            // A removed pop-up keeps the index unchanged, so the next one, now at this index, is
            // still processed.
            if (!alive)
            {
                this.variationAnimations.RemoveAt(animationIndex);
            }
            else
            {
                animationIndex++;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.materialPropertyBlock = new MaterialPropertyBlock();
        this.lifeAnimationMaterialPropertyBlock = new MaterialPropertyBlock();
        // The ids are static, so only the first instance of any BattleHealthStatus looks them up.
        if (statusShaderParamId == -1)
        {
            statusShaderParamId = Shader.PropertyToID(statusShaderParamName);
            armorStatusShaderParamId = Shader.PropertyToID(armorStatusShaderParamName);
            colorShaderParamId = Shader.PropertyToID(colorShaderParamName);
            mainTexShaderParamId = Shader.PropertyToID(mainTexShaderParamName);
            allocatedBlockInfoParamId = Shader.PropertyToID(allocatedBlockInfoParamName);
        }

        // The font texture goes into the pop-up property block so every pop-up material samples
        // the same glyph atlas.
        Texture fontTexture = this.ageFont.Material.GetTexture(mainTexShaderParamId);
        Diagnostics.Assert(fontTexture != null);
        this.lifeAnimationMaterialPropertyBlock.SetTexture(mainTexShaderParamId, fontTexture);
        this.battleFeedbackMappingDatabase = Databases.GetDatabase<BattleFeedbackMapping>(true);
        this.encodingTextureManager = null;

        IViewService viewService = Services.GetService<IViewService>();
        WorldView worldView = viewService.CurrentView as WorldView;
        WorldViewTechnique worldViewTechnique = worldView.CurrentWorldViewTechnique;
        this.globalPositionningService = worldViewTechnique.Services.GetService<IGlobalPositionningService>();
        this.encodingTextureManager = worldViewTechnique.GetService<EncodingTextureManager>();
        // The block must exist before UpdateStatusIcons and UpdateMoralStatus below, since both
        // write pixels into it.
        this.encodingTextureManager.AllocBlock(ref this.allocatedBlock);
        if (this.iconsMaterial != null)
        {
            // The serialized materials are replaced by the ones the encoding texture manager
            // returns for them.
            this.iconsMaterial = this.encodingTextureManager.GetBindedMaterial(this.iconsMaterial);
        }

        if (this.groundIconsMaterial != null)
        {
            this.groundIconsMaterial = this.encodingTextureManager.GetBindedMaterial(this.groundIconsMaterial);
        }

        this.UpdateStatusIcons();
        this.UpdateMoralStatus();

        ICameraService cameraService = Services.GetService<ICameraService>();
        this.gameCamera = cameraService.Camera;

        MeshFilter meshFilter = base.GetComponent<MeshFilter>();
        Diagnostics.Assert(meshFilter != null);
        this.lifeBarMesh = meshFilter.sharedMesh;

        // Each icon mesh is looked up by name; the first instance to find none builds it and
        // registers it for the others.
        string lowMeshName = "BattleHealthStatusLowMesh";
        this.iconStatusLowMesh = this.encodingTextureManager.GetMesh(lowMeshName);
        if (this.iconStatusLowMesh == null)
        {
            this.iconStatusLowMesh = CreateBattleHealthStatusLowMesh();
            this.encodingTextureManager.SetMesh(lowMeshName, this.iconStatusLowMesh);
        }

        string highMeshName = "BattleHealthStatusHighMesh";
        this.iconStatusHighMesh = this.encodingTextureManager.GetMesh(highMeshName);
        if (this.iconStatusHighMesh == null)
        {
            this.iconStatusHighMesh = CreateBattleHealthStatusHighMesh();
            this.encodingTextureManager.SetMesh(highMeshName, this.iconStatusHighMesh);
        }

        string groundMeshName = "BattleHealthStatusGroundMesh";
        this.iconStatusGroundMesh = this.encodingTextureManager.GetMesh(groundMeshName);
        if (this.iconStatusGroundMesh == null)
        {
            this.iconStatusGroundMesh = CreateBattleHealthStatusGroundMesh();
            this.encodingTextureManager.SetMesh(groundMeshName, this.iconStatusGroundMesh);
        }

        // Created last; Change calls and LateUpdate depend on it.
        this.variationAnimations = new List<HealthVariationAnimation>();
        this.UpdateMaterialPropertyBlock();
    }

    /// <summary>
    /// Vertices of quad q are 4q..4q+3 in the order bottom-left, top-left, bottom-right, top-right,
    /// and indices 6q..6q+5 hold triangles 0-1-3 and 0-3-2.
    /// </summary>
    private static void FillQuadIndices(int[] indices, int quadCount)
    {
        for (int quadIndex = 0; quadIndex < quadCount; quadIndex++)
        {
            int indexOffset = quadIndex * 6;
            int vertexOffset = quadIndex * 4;
            indices[indexOffset] = 0 + vertexOffset;
            indices[indexOffset + 1] = 1 + vertexOffset;
            indices[indexOffset + 2] = 3 + vertexOffset;
            indices[indexOffset + 3] = 0 + vertexOffset;
            indices[indexOffset + 4] = 3 + vertexOffset;
            indices[indexOffset + 5] = 2 + vertexOffset;
        }
    }

    /// <summary>
    /// Vertices are assigned first because Unity checks the other attribute arrays against the
    /// vertex count.
    /// </summary>
    private static void ApplyMesh(Mesh mesh, Vector3[] vertices, Vector3[] normals, Vector4[] tangents, Vector2[] uv, Vector2[] uv2, Color32[] colors, int[] indices)
    {
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.tangents = tangents;
        mesh.uv = uv;
        mesh.uv2 = uv2;
        mesh.colors32 = colors;
        mesh.SetTriangles(indices, 0);
    }

    /// <summary>
    /// Builds three vertical quads 0.45 high forming an open bent wall in front of the origin, with
    /// uv.x running from 0 to 3 across the quads and uv2 left at zero.
    /// </summary>
    private static Mesh CreateBattleHealthStatusLowMesh()
    {
        Mesh mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.BattleHealth);
        int quadCount = 3;
        Vector3[] vertices = new Vector3[quadCount * 4];
        Vector2[] uv = new Vector2[vertices.Length];
        Vector2[] uv2 = new Vector2[vertices.Length];
        Color32[] colors = new Color32[vertices.Length];
        Vector3[] normals = new Vector3[vertices.Length];
        Vector4[] tangents = new Vector4[vertices.Length];
        int[] indices = new int[6 * quadCount];

        float sin30 = 0.5f;
        float cos30 = 0.866f;
        float scale = 0.9f;
        // With scale 0.9: height 0.45, sideX ≈ 0.351, sideZ ≈ -0.698, farX ≈ 0.779, farZ = -0.45
        // and frontZ = -0.9.
        float height = scale * 0.5f;
        float sideX = scale * height * cos30;
        float sideZ = scale * (-1f + height * sin30);
        float farX = scale * cos30;
        float farZ = scale * -sin30;
        float frontZ = scale * -1f;
        Vector3 leftNormal = new Vector3(-sin30, 0f, -cos30);
        Vector3 rightNormal = new Vector3(sin30, 0f, -cos30);
        Vector4 leftTangent = new Vector4(cos30, 0f, -sin30, 1f);
        Vector4 rightTangent = new Vector4(cos30, 0f, sin30, 1f);

        vertices[0] = new Vector3(-sideX, 0f, sideZ);
        vertices[1] = new Vector3(-sideX, height, sideZ);
        vertices[2] = new Vector3(0f, 0f, frontZ);
        vertices[3] = new Vector3(0f, height, frontZ);
        uv[0] = new Vector2(0f, 0f);
        uv2[0] = new Vector2(0f, 0f);
        colors[0] = new Color32(2, 4, 0, 0);
        normals[0] = leftNormal;
        tangents[0] = leftTangent;
        uv[1] = new Vector2(0f, 1f);
        uv2[1] = new Vector2(0f, 0f);
        colors[1] = new Color32(2, 0, 0, 4);
        normals[1] = leftNormal;
        tangents[1] = leftTangent;
        uv[2] = new Vector2(1f, 0f);
        uv2[2] = new Vector2(0f, 0f);
        colors[2] = new Color32(6, 4, 4, 0);
        normals[2] = leftNormal;
        tangents[2] = leftTangent;
        uv[3] = new Vector2(1f, 1f);
        uv2[3] = new Vector2(0f, 0f);
        colors[3] = new Color32(6, 0, 4, 4);
        normals[3] = leftNormal;
        tangents[3] = leftTangent;

        vertices[4] = new Vector3(0f, 0f, frontZ);
        vertices[5] = new Vector3(0f, height, frontZ);
        vertices[6] = new Vector3(sideX, 0f, sideZ);
        vertices[7] = new Vector3(sideX, height, sideZ);
        uv[4] = new Vector2(1f, 0f);
        uv2[4] = new Vector2(0f, 0f);
        colors[4] = new Color32(0, 1, 0, 0);
        normals[4] = rightNormal;
        tangents[4] = rightTangent;
        uv[5] = new Vector2(1f, 1f);
        uv2[5] = new Vector2(0f, 0f);
        colors[5] = new Color32(0, 0, 0, 1);
        normals[5] = rightNormal;
        tangents[5] = rightTangent;
        uv[6] = new Vector2(2f, 0f);
        uv2[6] = new Vector2(0f, 0f);
        colors[6] = new Color32(1, 1, 1, 0);
        normals[6] = rightNormal;
        tangents[6] = rightTangent;
        uv[7] = new Vector2(2f, 1f);
        uv2[7] = new Vector2(0f, 0f);
        colors[7] = new Color32(1, 0, 1, 1);
        normals[7] = rightNormal;
        tangents[7] = rightTangent;

        vertices[8] = new Vector3(sideX, 0f, sideZ);
        vertices[9] = new Vector3(sideX, height, sideZ);
        vertices[10] = new Vector3(farX, 0f, farZ);
        vertices[11] = new Vector3(farX, height, farZ);
        uv[8] = new Vector2(2f, 0f);
        uv2[8] = new Vector2(0f, 0f);
        colors[8] = new Color32(0, 4, 0, 0);
        normals[8] = rightNormal;
        tangents[8] = rightTangent;
        uv[9] = new Vector2(2f, 1f);
        uv2[9] = new Vector2(0f, 0f);
        colors[9] = new Color32(0, 2, 0, 2);
        normals[9] = rightNormal;
        tangents[9] = rightTangent;
        uv[10] = new Vector2(3f, 0f);
        uv2[10] = new Vector2(0f, 0f);
        colors[10] = new Color32(2, 4, 2, 0);
        normals[10] = rightNormal;
        tangents[10] = rightTangent;
        uv[11] = new Vector2(3f, 1f);
        uv2[11] = new Vector2(0f, 0f);
        colors[11] = new Color32(2, 2, 2, 2);
        normals[11] = rightNormal;
        tangents[11] = rightTangent;

        FillQuadIndices(indices, quadCount);
        // Color32 values are stored per vertex unchanged for the icon material to read.
        ApplyMesh(mesh, vertices, normals, tangents, uv, uv2, colors, indices);
        return mesh;
    }

    /// <summary>
    /// All four positions are the same point (0, 0, -0.1); the corners differ only in uv2, spanning
    /// x from -0.2 to 0.2 and y from 0.5 to 1.3.
    /// </summary>
    private static Mesh CreateBattleHealthStatusHighMesh()
    {
        Mesh mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.BattleHealth);
        int quadCount = 1;
        Vector3[] vertices = new Vector3[quadCount * 4];
        Vector2[] uv = new Vector2[vertices.Length];
        Vector2[] uv2 = new Vector2[vertices.Length];
        Color32[] colors = new Color32[vertices.Length];
        Vector3[] normals = new Vector3[vertices.Length];
        Vector4[] tangents = new Vector4[vertices.Length];
        int[] indices = new int[6 * quadCount];

        float iconSize = 0.4f;
        float left = 0f;
        float bottom = 0f;
        float right = 0f;
        float top = 0f;
        float depth = -0.1f;
        float offsetLeft = -0.5f * iconSize;
        float offsetBottom = 0.5f;
        float offsetRight = 0.5f * iconSize;
        float offsetTop = offsetBottom + 2f * iconSize;
        Vector3 normal = new Vector3(0f, 0f, -1f);
        Vector4 tangent = new Vector4(1f, 0f, 0f, 1f);

        vertices[0] = new Vector3(left, bottom, depth);
        vertices[1] = new Vector3(left, top, depth);
        vertices[2] = new Vector3(right, bottom, depth);
        vertices[3] = new Vector3(right, top, depth);
        uv[0] = new Vector2(0f, 0f);
        uv2[0] = new Vector2(offsetLeft, offsetBottom);
        colors[0] = new Color32(6, 0, 0, 0);
        normals[0] = normal;
        tangents[0] = tangent;
        uv[1] = new Vector2(0f, 0f);
        uv2[1] = new Vector2(offsetLeft, offsetTop);
        colors[1] = new Color32(6, 4, 0, 4);
        normals[1] = normal;
        tangents[1] = tangent;
        uv[2] = new Vector2(0f, 0f);
        uv2[2] = new Vector2(offsetRight, offsetBottom);
        colors[2] = new Color32(8, 0, 2, 0);
        normals[2] = normal;
        tangents[2] = tangent;
        uv[3] = new Vector2(0f, 0f);
        uv2[3] = new Vector2(offsetRight, offsetTop);
        colors[3] = new Color32(8, 4, 2, 4);
        normals[3] = normal;
        tangents[3] = tangent;

        FillQuadIndices(indices, quadCount);
        ApplyMesh(mesh, vertices, normals, tangents, uv, uv2, colors, indices);
        return mesh;
    }

    /// <summary>
    /// Builds a flat square 1.875 on a side, centred on the origin in the XZ plane at height 0.005,
    /// with uv and uv2 left at zero.
    /// </summary>
    private static Mesh CreateBattleHealthStatusGroundMesh()
    {
        Mesh mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.BattleHealth);
        int quadCount = 1;
        Vector3[] vertices = new Vector3[quadCount * 4];
        Vector2[] uv = new Vector2[vertices.Length];
        Vector2[] uv2 = new Vector2[vertices.Length];
        Color32[] colors = new Color32[vertices.Length];
        Vector3[] normals = new Vector3[vertices.Length];
        Vector4[] tangents = new Vector4[vertices.Length];
        int[] indices = new int[6 * quadCount];

        float left = -0.9375f;
        float height = 0.005f;
        float right = 0.9375f;
        float back = -0.9375f;
        float front = 0.9375f;
        float offsetLeft = 0f;
        float offsetBottom = 0f;
        float offsetRight = 0f;
        float offsetTop = 0f;
        Vector3 normal = new Vector3(0f, 0f, -1f);
        Vector4 tangent = new Vector4(1f, 0f, 0f, 1f);

        vertices[0] = new Vector3(left, height, back);
        vertices[1] = new Vector3(left, height, front);
        vertices[2] = new Vector3(right, height, back);
        vertices[3] = new Vector3(right, height, front);
        uv[0] = new Vector2(0f, 0f);
        uv2[0] = new Vector2(offsetLeft, offsetBottom);
        colors[0] = new Color32(1, 0, 0, 0);
        normals[0] = normal;
        tangents[0] = tangent;
        uv[1] = new Vector2(0f, 0f);
        uv2[1] = new Vector2(offsetLeft, offsetTop);
        colors[1] = new Color32(1, 1, 0, 1);
        normals[1] = normal;
        tangents[1] = tangent;
        uv[2] = new Vector2(0f, 0f);
        uv2[2] = new Vector2(offsetRight, offsetBottom);
        colors[2] = new Color32(2, 0, 1, 0);
        normals[2] = normal;
        tangents[2] = tangent;
        uv[3] = new Vector2(0f, 0f);
        uv2[3] = new Vector2(offsetRight, offsetTop);
        colors[3] = new Color32(2, 1, 1, 1);
        normals[3] = normal;
        tangents[3] = tangent;

        FillQuadIndices(indices, quadCount);
        ApplyMesh(mesh, vertices, normals, tangents, uv, uv2, colors, indices);
        return mesh;
    }

    private void UpdateMaterialPropertyBlock()
    {
        // Splits the block's base index into column and row using Y as the width: X = 37 with Y =
        // 16 gives (5, 2).
        int blockX = this.allocatedBlock.X % this.allocatedBlock.Y;
        int blockY = this.allocatedBlock.X / this.allocatedBlock.Y;
        this.materialPropertyBlock.SetVector(allocatedBlockInfoParamId, new Vector4(blockX, blockY, 0f, 0f));
        // Health vector is (displayed/max, target/max, show alpha, highlight): max 100, displayed
        // 80 and target 60 give (0.8, 0.6, …).
        this.materialPropertyBlock.SetVector(statusShaderParamId, new Vector4(
            this.healthVariationAnimation.CurrentDisplayedValue / this.healthVariationAnimation.MaxValue,
            this.healthVariationAnimation.CurrentValue / this.healthVariationAnimation.MaxValue,
            this.currentShowStatus,
            this.healthVariationAnimation.EnhanceVisibilityStatus));

        float armorMaxValue = this.armorVariationAnimation.MaxValue;
        if (GameManager.Preferences.GameGraphicSettings.ShowOnlyRemainingArmor)
        {
            // The remaining armor becomes the full scale, so the armor part reads full until it
            // changes; the 0.0001 floor avoids dividing by zero.
            armorMaxValue = Math.Max(0.0001f, Math.Max(this.armorVariationAnimation.CurrentDisplayedValue, this.armorVariationAnimation.CurrentValue));
        }

        if (GameManager.Preferences.GameGraphicSettings.RemoveArmorBarWhenNoMoreArmor)
        {
            float remainingArmor = Math.Max(this.armorVariationAnimation.CurrentDisplayedValue, this.armorVariationAnimation.CurrentValue);
            // With no armor left the tiny maximum makes the health share in z become almost 1.
            if (remainingArmor == 0f)
            {
                armorMaxValue = 0.0001f;
            }
        }

        // The z component is health's share of the combined bar: health max 100 with armor max 50
        // gives 0.667.
        this.materialPropertyBlock.SetVector(armorStatusShaderParamId, new Vector4(
            this.armorVariationAnimation.CurrentDisplayedValue / armorMaxValue,
            this.armorVariationAnimation.CurrentValue / armorMaxValue,
            this.healthVariationAnimation.MaxValue / (armorMaxValue + this.healthVariationAnimation.MaxValue),
            this.armorVariationAnimation.EnhanceVisibilityStatus));
        this.materialPropertyBlock.SetColor(colorShaderParamId, this.factionColor);
    }

    private void UpdateStatusIcons()
    {
        Diagnostics.Assert(this.alterations.Count == this.alterationEndDates.Count);
        if (leftSideIcons == null)
        {
            leftSideIcons = new List<BattleFeedbackMapping>();
            rightSideIcons = new List<BattleFeedbackMapping>();
            upSideIcons = new List<BattleFeedbackMapping>();
            groundSideIcons = new List<BattleFeedbackMapping>();
        }

        // The scratch lists are created even when there is no block, but no expiry or pixel work
        // is done.
        if (this.allocatedBlock.X < 0)
        {
            return;
        }

        Diagnostics.Assert(leftSideIcons.Count == 0);
        Diagnostics.Assert(rightSideIcons.Count == 0);
        Diagnostics.Assert(upSideIcons.Count == 0);
        Diagnostics.Assert(groundSideIcons.Count == 0);

        float time = Time.time;
        // Reset before the loop so only surviving entries set the next rebuild time; with no timed
        // entries it stays at float.MaxValue.
        this.nextOutOfDateStatus = float.MaxValue;
        for (int index = 0; index < this.alterations.Count; index++)
        {
            float endDate = this.alterationEndDates[index];
            if (time > endDate)
            {
                if (this.verbose)
                {
                    Diagnostics.Log("BattleHealthStatus.Removed (out of date) {0}", new object[] { this.alterations[index] });
                }

                this.alterations.RemoveAt(index);
                this.alterationEndDates.RemoveAt(index);
                // Stepping back after a removal makes the loop revisit the element that slid into
                // this index.
                index--;
            }
            else
            {
                this.nextOutOfDateStatus = Math.Min(endDate, this.nextOutOfDateStatus);
                BattleFeedbackMapping mapping = null;
                // Names without a mapping are skipped, and one mapping can be placed in several
                // side regions.
                if (this.battleFeedbackMappingDatabase.TryGetValue((StaticString)this.alterations[index], out mapping))
                {
                    if (mapping.LeftSide)
                    {
                        leftSideIcons.Add(mapping);
                    }

                    if (mapping.UpSide)
                    {
                        upSideIcons.Add(mapping);
                    }

                    if (mapping.RightSide)
                    {
                        rightSideIcons.Add(mapping);
                    }

                    if (mapping.GroundSide)
                    {
                        groundSideIcons.Add(mapping);
                    }
                }
            }
        }

        // Regions within the block as (column, row, width, height): left (2,0,4,4), right
        // (0,2,2,2), up (6,0,2,4) and ground (1,0,1,1); the moral pixel is at (0,0).
        this.UpdateStatusIconePart(leftSideIcons, 2, 0, 4, 4);
        this.UpdateStatusIconePart(rightSideIcons, 0, 2, 2, 2);
        this.UpdateStatusIconePart(upSideIcons, 6, 0, 2, 4);
        this.UpdateStatusIconePart(groundSideIcons, 1, 0, 1, 1);
        leftSideIcons.Clear();
        rightSideIcons.Clear();
        upSideIcons.Clear();
        groundSideIcons.Clear();
        Diagnostics.Assert(this.alterations.Count == this.alterationEndDates.Count);
    }

    private void UpdateMoralStatus()
    {
        // Uses the target moral, not the displayed one, and writes one pixel.
        this.UpdateStatusMoralIconePart(this.moralVariationAnimation.CurrentValue, 0, 0, 1, 1);
    }

    /// <summary>
    /// Chooses the largest scale that divides both sides and still leaves room for every icon, then
    /// writes every pixel of the region, blank ones included.
    /// </summary>
    private void UpdateStatusIconePart(List<BattleFeedbackMapping> battleFeedbackMappings, int startX, int startY, int blockWidth, int blockHeight)
    {
        int iconCount = battleFeedbackMappings.Count;
        int maxScale = Math.Min(blockWidth, blockHeight);
        int scale = 1;
        // For a 4×4 region: one icon gives scale 4, two to four icons give scale 2, and five or
        // more stay at 1; a 2×2 region with two icons stays at 1.
        for (int candidateScale = 2; candidateScale <= maxScale; candidateScale++)
        {
            if (blockWidth % candidateScale == 0 && blockHeight % candidateScale == 0)
            {
                int scaledWidth = blockWidth / candidateScale;
                int scaledHeight = blockHeight / candidateScale;
                int capacity = scaledWidth * scaledHeight;
                if (capacity >= iconCount)
                {
                    scale = candidateScale;
                }
            }
        }

        int iconsPerRow = blockWidth / scale;
        for (int row = 0; row < blockHeight; row++)
        {
            // Row-major index into the texture content: base X, plus the column offset, plus the
            // row times the stride Y.
            int pixelIndex = this.allocatedBlock.X + startX + (row + startY) * this.allocatedBlock.Y;
            for (int column = 0; column < blockWidth; column++)
            {
                // With scale 2 on a 4×4 region, column 3 row 1 maps to icon 1 and column 0 row 2
                // to icon 2; indices past the icon count give blank pixels.
                int iconIndex = column / scale + row / scale * iconsPerRow;
                BattleFeedbackMapping mapping = (iconIndex >= iconCount) ? null : battleFeedbackMappings[iconIndex];
                if (mapping != null)
                {
                    // Red holds the alpha index, green the color index and alpha the scale; blank
                    // pixels keep the scale with zeros elsewhere.
                    this.encodingTextureManager.EncodingTextureContent[pixelIndex] = new Color32((byte)mapping.IconeAlphaIndex, (byte)mapping.IconeColorIndex, 0, (byte)scale);
                }
                else
                {
                    this.encodingTextureManager.EncodingTextureContent[pixelIndex] = new Color32(0, 0, 0, (byte)scale);
                }

                pixelIndex++;
            }
        }
    }

    private void UpdateStatusMoralIconePart(float moral, int startX, int startY, int blocWidth, int blockHeight)
    {
        int maxMoralLevel = 6;
        // Moral -3.4 gives level 3, and moral 9 is capped at 6; rounding is to even, so 2.5 gives
        // 2.
        int moralLevel = Math.Min(maxMoralLevel, (int)Math.Round(Math.Abs(moral)));
        BattleFeedbackMapping mapping = null;
        if (moralStatusMappingName == null)
        {
            moralStatusMappingName = new string[maxMoralLevel + 1];
            negativeMoralStatusMappingName = new string[maxMoralLevel + 1];
            for (int index = 0; index < moralStatusMappingName.Length; index++)
            {
                moralStatusMappingName[index] = string.Format("BattleMoral{0}", index);
                negativeMoralStatusMappingName[index] = string.Format("BattleMoral{0}", -index);
            }
        }

        // Zero or negative moral uses the negative table, whose index 0 is still "BattleMoral0"
        // because -0 formats as 0.
        string mappingName = (moral > 0f) ? moralStatusMappingName[moralLevel] : negativeMoralStatusMappingName[moralLevel];
        if (!this.battleFeedbackMappingDatabase.TryGetValue((StaticString)mappingName, out mapping))
        {
            // On a missing mapping the pixels keep their previous content.
            Diagnostics.LogError("Unable to find mapping for {0} for moral {1}", new object[] { mappingName, moral });
            return;
        }

        // The scale is the region width, which is 1 for the only call.
        int scale = blocWidth;
        for (int row = 0; row < blockHeight; row++)
        {
            int pixelIndex = this.allocatedBlock.X + startX + (row + startY) * this.allocatedBlock.Y;
            for (int column = 0; column < blocWidth; column++)
            {
                this.encodingTextureManager.EncodingTextureContent[pixelIndex] = new Color32((byte)mapping.IconeAlphaIndex, (byte)mapping.IconeColorIndex, 0, (byte)scale);
                pixelIndex++;
            }
        }
    }

    /// <summary>
    /// Tracks one bar value: the target in CurrentValue, the drawn value in CurrentDisplayedValue,
    /// which trails the target, and a highlight that must fade before the trail starts.
    /// </summary>
    private struct StatusVariationAnimation
    {
        public float MaxValue;
        public float CurrentDisplayedValue;
        public float CurrentValue;
        public float EnhanceVisibilityStatus;

        /// <summary>
        /// The parameters are not used; every value starts at 1 with no highlight.
        /// </summary>
        public StatusVariationAnimation(bool verbose, string valueName)
        {
            this.MaxValue = 1f;
            this.CurrentDisplayedValue = 1f;
            this.CurrentValue = 1f;
            this.EnhanceVisibilityStatus = 0f;
        }

        public void SetCurrentValue(float currentValue)
        {
            this.CurrentValue = currentValue;
            this.CurrentDisplayedValue = currentValue;
        }

        public void SetMaxValue(float maxValue)
        {
            Diagnostics.Assert(maxValue > 0f);
            this.MaxValue = maxValue;
        }

        public void ChangeValue(float delta, bool critical)
        {
            // The critical flag is not read; each change adds 1 to the highlight, so two quick
            // hits start near 2 and take longer to fade.
            this.CurrentValue += delta;
            this.EnhanceVisibilityStatus++;
        }

        public bool Update(float dt)
        {
            // Returns false only when there is no highlight and the displayed value equals the
            // target.
            if (this.EnhanceVisibilityStatus > 0f || this.CurrentDisplayedValue != this.CurrentValue)
            {
                if (this.EnhanceVisibilityStatus > 0f)
                {
                    // Exponential decay plus a small linear drain so the value reaches zero: 1
                    // with dt 0.02 becomes 1·exp(-0.04) - 0.0001 ≈ 0.9607.
                    this.EnhanceVisibilityStatus = Math.Max(0f, this.EnhanceVisibilityStatus * (float)Math.Exp(-BattleHealthStatus.enhanceVisibilityFadeOutSpeedFactor * dt) - 0.005f * dt);
                }

                if (this.EnhanceVisibilityStatus < BattleHealthStatus.maxEnhanceVisibilityValueToStartHealthAnimation)
                {
                    // The gap shrinks by exp(-2·dt): displayed 80, target 60, max 100 and dt 0.1
                    // give a gap of 0.2·0.819 ≈ 0.164, so displayed becomes about 76.4.
                    float proportion = (this.CurrentDisplayedValue - this.CurrentValue) / this.MaxValue;
                    float attenuatedProportion = proportion * (float)Math.Exp(-BattleHealthStatus.healthProportionAnimationSpeedFactor * dt);
                    this.CurrentDisplayedValue = this.CurrentValue + attenuatedProportion * this.MaxValue;
                }

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// One floating number pop-up: a text mesh with a background band, which holds still while
    /// highlighted, then fades in alpha and finally shrinks its width until it is removed.
    /// </summary>
    public class HealthVariationAnimation
    {
        private Mesh mesh;
        private float currentTime;
        private float healthVariation;
        private float maxHealth;
        /// <summary>
        /// Trails nextValue the same way as the bar so healthMove can follow the drain.
        /// </summary>
        private float displayedValue;
        private float nextValue;
        private float enhanceVisibilityStatus;
        private float fullHealthMove;
        /// <summary>
        /// Total text width, added to the running offset of later pop-ups and shrunk once alpha is
        /// low.
        /// </summary>
        private float width;
        private int quality;
        private float alpha;

        /// <summary>
        /// backgroundHalfSize receives lifeAnimationBackgroundSize, and fullHealthMove is the
        /// movement at full health used to scale healthMove.
        /// </summary>
        public HealthVariationAnimation(AgeFont ageFont, float previousValue, float nextValue, float maxHealth, int quality, float textSize, float textPosition, float backgroundHalfSize, float fullHealthMove, Vector3 lifeAnimationPositionOffset)
        {
            this.healthVariation = nextValue - previousValue;
            string text = FormatHealthVariation(previousValue, nextValue);
            this.quality = quality;
            this.CreateMesh(ageFont, text, this.quality, textSize, textPosition, backgroundHalfSize, lifeAnimationPositionOffset);
            this.currentTime = 0f;
            this.maxHealth = maxHealth;
            this.enhanceVisibilityStatus = 0f;
            this.fullHealthMove = fullHealthMove;
            this.displayedValue = previousValue;
            this.nextValue = nextValue;
            this.alpha = 1f;
        }

        public float HealthVariation
        {
            get
            {
                return this.healthVariation;
            }
        }

        public int Quality
        {
            get
            {
                return this.quality;
            }
        }

        public static string FormatHealthVariation(float before, float after)
        {
            // Both values are truncated before subtracting: 99.7 to 87.2 gives 99 and 87, so the
            // text is "-12"; a gain reads "+5" and no change reads "0".
            int beforeValue = (int)before;
            int afterValue = (int)after;
            return (afterValue - beforeValue).ToString("+#;-#;0");
        }

        public bool Update(Material material, Matrix4x4 basematrix, float dt, MaterialPropertyBlock materialPropertyBlock, Camera camera, float globalAlphaMultiplier, ref float currentTranslateX)
        {
            this.currentTime += dt;
            // Computed from total elapsed time rather than decayed per frame, so each pop-up holds
            // for about 2.3 s before fading.
            this.enhanceVisibilityStatus = Math.Max(0f, (float)Math.Exp(-BattleHealthStatus.enhanceVisibilityFadeOutSpeedFactor * this.currentTime)) - 0.005f * this.currentTime;
            if (this.enhanceVisibilityStatus < BattleHealthStatus.maxEnhanceVisibilityValueToStartHealthAnimation)
            {
                // Alpha is multiplied by the same factor as the value gap, so both fade together.
                float proportion = (this.displayedValue - this.nextValue) / this.maxHealth;
                float attenuation = (float)Math.Exp(-BattleHealthStatus.healthProportionAnimationSpeedFactor * dt);
                float attenuatedProportion = proportion * attenuation;
                this.displayedValue = this.nextValue + attenuatedProportion * this.maxHealth;
                this.alpha *= attenuation;
            }

            // Scales the move by displayed/max: fullHealthMove 1 with 55 of 100 gives 0.55.
            float healthMove = this.fullHealthMove * this.displayedValue / this.maxHealth;
            // Below alpha 0.15 the width shrinks, pulling later pop-ups left.
            if (this.alpha < 0.15f)
            {
                this.width *= (float)Math.Exp(-BattleHealthStatus.enhanceVisibilityFadeOutSpeedFactor * dt);
            }

            // A pop-up is finished only when alpha is below 0.01 and its width below 1; until then
            // it is not drawn but still takes up space.
            if (this.alpha < 0.01f)
            {
                if (this.width < 1f)
                {
                    this.ClearContent();
                    return false;
                }
            }
            else
            {
                // Vector sent as (alpha, highlight, health move, horizontal offset).
                materialPropertyBlock.SetVector(BattleHealthStatus.statusShaderParamId, new Vector4(this.alpha, this.enhanceVisibilityStatus, healthMove, currentTranslateX));
                Graphics.DrawMesh(this.mesh, basematrix, material, 0, camera, 0, materialPropertyBlock, false, false);
            }

            // The width is added whether or not this pop-up was drawn.
            currentTranslateX = currentTranslateX + this.width;
            return true;
        }

        /// <summary>
        /// Vertex order here is bottom-left, bottom-right, top-left, top-right, so triangles 0-2-3
        /// and 0-3-1 wind the same way as FillQuadIndices does for its own order.
        /// </summary>
        private static void AddQuad(int[] indices, int vertexIndex, int indexIndex)
        {
            indices[indexIndex] = vertexIndex;
            indices[indexIndex + 1] = vertexIndex + 2;
            indices[indexIndex + 2] = vertexIndex + 3;
            indices[indexIndex + 3] = vertexIndex;
            indices[indexIndex + 4] = vertexIndex + 3;
            indices[indexIndex + 5] = vertexIndex + 1;
        }

        internal void ClearContent()
        {
            // The mesh returns to the pool and the reference is cleared.
            UnityGraphicObjectPool.Singleton.Release(this.mesh, PrimitiveLayerMask.BattleHealth);
            this.mesh = null;
        }

        private void CreateMesh(AgeFont ageFont, string stringToWrite, int quality, float textSize, float textPosition, float backgroundHalfSize, Vector3 lifeAnimationPositionOffset)
        {
            // "-12" becomes "  -12  ", seven characters; the two added cells below make nine.
            stringToWrite = string.Format("  {0}  ", stringToWrite);
            int characterCount = stringToWrite.Length + 2;
            // Twelve vertices per cell: four for the glyph, four for the band below it and four
            // for the band above.
            Vector3[] vertices = new Vector3[characterCount * 4 * 3];
            Vector2[] uv = new Vector2[vertices.Length];
            Vector2[] uv2 = new Vector2[vertices.Length];
            Color[] colors = new Color[vertices.Length];
            // For nine cells: 9·18 = 162 indices for glyphs and bands plus 8·18 = 144 for the
            // bridges between neighbours, 306 in all.
            int[] indices = new int[characterCount * 3 * 6 + (characterCount - 1) * 3 * 6];
            for (int vertex = 0; vertex < vertices.Length; vertex++)
            {
                uv[vertex] = Vector2.zero;
            }

            float left = 0f;
            int indexIndex = 0;
            int vertexIndex = 0;
            float cursor = 0f;
            Vector2 charSize = default(Vector2);
            Vector2 charOffset = default(Vector2);
            Rect charUV = default(Rect);
            float advance = 0f;
            for (int characterIndex = 0; characterIndex < characterCount; characterIndex++)
            {
                // The first and last cells are blank cells using the space's advance as width with
                // zero height.
                if (characterIndex == 0 || characterIndex + 1 == characterCount)
                {
                    ageFont.GetCharInfo(' ', '\0', out charSize, out charOffset, out charUV, out advance);
                    charSize = new Vector2(advance, 0f);
                }
                else
                {
                    char character = stringToWrite[characterIndex - 1];
                    ageFont.GetCharInfo(character, '\0', out charSize, out charOffset, out charUV, out advance);
                }

                Vector3 origin = new Vector3(cursor, 0f, 0f) + new Vector3(charOffset.x, charOffset.y, 0f);
                Vector3 verticalOffset = new Vector3(0f, textPosition, 0f);
                // Glyph offset plus cursor, scaled by textSize and raised by textPosition.
                vertices[vertexIndex] = verticalOffset + textSize * origin;
                vertices[vertexIndex + 1] = verticalOffset + textSize * (origin + new Vector3(charSize.x, 0f, 0f));
                vertices[vertexIndex + 2] = verticalOffset + textSize * (origin + new Vector3(0f, charSize.y, 0f));
                vertices[vertexIndex + 3] = verticalOffset + textSize * (origin + new Vector3(charSize.x, charSize.y, 0f));
                uv[vertexIndex] = new Vector2(charUV.xMin, charUV.yMin);
                uv[vertexIndex + 1] = new Vector2(charUV.xMax, charUV.yMin);
                uv[vertexIndex + 2] = new Vector2(charUV.xMin, charUV.yMax);
                uv[vertexIndex + 3] = new Vector2(charUV.xMax, charUV.yMax);
                AddQuad(indices, vertexIndex, indexIndex);
                indexIndex += 6;
                vertexIndex += 4;
                cursor += advance;
            }

            // Total advance times textSize; left stays 0, so this is also the width.
            float right = cursor * textSize;
            Diagnostics.Assert(vertexIndex == characterCount * 4);
            float bottom = -backgroundHalfSize;
            float top = backgroundHalfSize;
            for (int characterIndex = 0; characterIndex < characterCount; characterIndex++)
            {
                int characterVertex = characterIndex * 4;
                // The bottom band runs from the glyph's bottom edge down to -backgroundHalfSize
                // and the top band from its top edge up to +backgroundHalfSize.
                vertices[vertexIndex] = new Vector3(vertices[characterVertex].x, bottom);
                vertices[vertexIndex + 1] = new Vector3(vertices[characterVertex + 1].x, bottom);
                vertices[vertexIndex + 2] = vertices[characterVertex];
                vertices[vertexIndex + 3] = vertices[characterVertex + 1];
                AddQuad(indices, vertexIndex, indexIndex);
                indexIndex += 6;
                vertexIndex += 4;

                vertices[vertexIndex] = vertices[characterVertex + 2];
                vertices[vertexIndex + 1] = vertices[characterVertex + 3];
                vertices[vertexIndex + 2] = new Vector3(vertices[characterVertex + 2].x, top);
                vertices[vertexIndex + 3] = new Vector3(vertices[characterVertex + 3].x, top);
                AddQuad(indices, vertexIndex, indexIndex);
                indexIndex += 6;
                vertexIndex += 4;

                if (characterIndex > 0)
                {
                    // Band vertices start at characterCount·4, eight per cell; the three quads
                    // join the previous cell's right column (+1, +3, +5, +7) to this cell's left
                    // column (+0, +2, +4, +6), filling the gaps between glyphs.
                    int previous = (characterIndex - 1) * 8 + characterCount * 4;
                    int current = characterIndex * 8 + characterCount * 4;
                    indices[indexIndex] = previous + 1;
                    indices[indexIndex + 1] = previous + 3;
                    indices[indexIndex + 2] = current + 2;
                    indices[indexIndex + 3] = previous + 1;
                    indices[indexIndex + 4] = current + 2;
                    indices[indexIndex + 5] = current;
                    indices[indexIndex + 6] = previous + 3;
                    indices[indexIndex + 7] = previous + 5;
                    indices[indexIndex + 8] = current + 4;
                    indices[indexIndex + 9] = previous + 3;
                    indices[indexIndex + 10] = current + 4;
                    indices[indexIndex + 11] = current + 2;
                    indices[indexIndex + 12] = previous + 5;
                    indices[indexIndex + 13] = previous + 7;
                    indices[indexIndex + 14] = current + 6;
                    indices[indexIndex + 15] = previous + 5;
                    indices[indexIndex + 16] = current + 6;
                    indices[indexIndex + 17] = current + 4;
                    indexIndex += 18;
                }
            }

            // uv2 maps the background rectangle to 0..1, and the color holds its aspect: width 3
            // and height 2 give (1, 0.667).
            float largestSide = Math.Max(right - left, top - bottom);
            Color sizeRatio = new Color((right - left) / largestSide, (top - bottom) / largestSide, 0f, 0f);
            for (int vertex = 0; vertex < vertices.Length; vertex++)
            {
                Vector3 point = vertices[vertex];
                float normalizedX = (point.x - left) / (right - left);
                float normalizedY = (point.y - bottom) / (top - bottom);
                uv2[vertex] = new Vector2(normalizedX, normalizedY);
                colors[vertex] = sizeRatio;
                // The offset is added after uv2 is computed, so the normalization is unaffected.
                vertices[vertex] = vertices[vertex] + lifeAnimationPositionOffset;
            }

            Diagnostics.Assert(vertexIndex == vertices.Length);
            Diagnostics.Assert(indexIndex == indices.Length);
            // The mesh comes from the shared pool and goes back through ClearContent.
            this.mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.BattleHealth);
            this.mesh.vertices = vertices;
            this.mesh.uv = uv;
            this.mesh.uv2 = uv2;
            this.mesh.colors = colors;
            this.mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            this.width = right;
        }
    }
}
