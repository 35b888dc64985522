/*
 * Switches a battle pawn between its default child visuals and a set of alternative visual
 * objects. The alternative side fades through a "_VisibilityStatus" vector written to its
 * materials, and the default side fades through the pawn's own SetVisible. OnAlterationAdded
 * collects the default children and the materials under the alternative objects. HandleEvent then
 * reacts to swap, death-start and fade-out events. Fades of the alternative side are timed by
 * hand: a handler stores an end time and an optional callback, and Update deactivates the
 * alternative objects and runs that callback once Time.time reaches the end time. The pawn's
 * IsDisplayed flag tells which side is showing: true for the default visuals, false for the
 * alternative ones.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Math;

public class Alteration_PawnAlternativeVisual : Alteration
{
    /// <summary>
    /// Callback that Update runs once when the alternative visuals finish fading out. It is set to
    /// PerformPawnDeath, to ActivateDefaultVisualsFadeIn, or to null for no follow-up.
    /// </summary>
    private delegate void AlternativeVisualsFadeOutEndDalegate();

    private readonly StaticString name = new StaticString("Alteration_PawnAlternativeVisual");

    /// <summary>
    /// Filled in OnAlterationAdded from every renderer under BattlePawnAlternativeVisuals; each
    /// fade of the alternative side writes its visibility vector to these materials.
    /// </summary>
    private Material[] battlePawnAlternativeMaterials;

    /// <summary>
    /// Update polls this flag together with altVisualFadeOutEndTime; clearing the flag after the
    /// end time keeps the callback to a single run per fade.
    /// </summary>
    private bool altVisualIsFadingOut;
    private float altVisualFadeOutEndTime;

    private AlternativeVisualsFadeOutEndDalegate alternativeVisualsFadeOutEnd;

    public WorldBattlePawn BattlePawn { get; private set; }

    /// <summary>
    /// If this is still null when OnAlterationAdded runs, it is filled with every direct child of
    /// this object.
    /// </summary>
    public GameObject[] BattlePawnDefaultVisuals;

    public GameObject[] BattlePawnAlternativeVisuals;

    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }

    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        // For a root object the setup is skipped entirely, so BattlePawn stays null and
        // HandleEvent passes every event untouched.
        if (base.gameObject.transform.parent != null)
        {
            this.BattlePawn = base.gameObject.GetComponent<WorldBattlePawn>();
            if (this.BattlePawnDefaultVisuals == null)
            {
                int childCount = base.transform.childCount;
                this.BattlePawnDefaultVisuals = new GameObject[childCount];
                for (int i = 0; i < childCount; i++)
                {
                    this.BattlePawnDefaultVisuals[i] = base.transform.GetChild(i).gameObject;
                }
            }
            List<Material> alternativeMaterials = new List<Material>();
            if (this.BattlePawnAlternativeVisuals != null)
            {
                for (int j = 0; j < this.BattlePawnAlternativeVisuals.Length; j++)
                {
                    // Passing true includes inactive children, so materials of alternative visuals
                    // that are currently hidden are still collected. Renderer.materials gives this
                    // renderer's own material instances.
                    Renderer[] renderers = this.BattlePawnAlternativeVisuals[j].GetComponentsInChildren<Renderer>(true);
                    if (renderers != null)
                    {
                        for (int k = 0; k < renderers.Length; k++)
                        {
                            Renderer renderer = renderers[k];
                            alternativeMaterials.AddRange(renderer.materials);
                        }
                    }
                }
            }
            // With no alternative visuals this array is empty. The fade paths that pass it
            // to UpdateMaterialsVisibility need it set.
            this.battlePawnAlternativeMaterials = alternativeMaterials.ToArray();
        }
    }

    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        // BattlePawn is null when setup was skipped or when no WorldBattlePawn sits on this
        // object; nothing below runs in that case.
        if (this.BattlePawn == null)
        {
            return Alteration.Response.Pass;
        }
        if (eventName == Alteration.Events.AlterationSwapPawnVisual)
        {
            this.SwapVisuals();
        }
        else if (eventName == Alteration.Events.AlterationDeathStart)
        {
            // Death is staged only while the alternative visuals show. Their materials fade from 1
            // to 0 over 1 second, then Update hides them and calls PerformPawnDeath. While the
            // default visuals show, this event does nothing here.
            if (!this.BattlePawn.IsDisplayed)
            {
                this.UpdateMaterialsVisibility(1f, 0f, 1f, this.battlePawnAlternativeMaterials);
                float time = Time.time;
                this.altVisualIsFadingOut = true;
                this.altVisualFadeOutEndTime = time + 1f;
                this.alternativeVisualsFadeOutEnd = new AlternativeVisualsFadeOutEndDalegate(this.PerformPawnDeath);
            }
        }
        else if (eventName == Alteration.Events.AlterationFadeOutPawnVisual)
        {
            // The fade lasts 2 seconds unless a first parameter overrides it. That parameter is
            // unboxed straight to float, so it must be a boxed float.
            float fadeDuration = 2f;
            if (parameters.Length >= 1)
            {
                fadeDuration = (float)parameters[0];
            }
            // If the alternative side is showing, it fades out with no callback afterwards;
            // otherwise the default visuals fade out through the pawn.
            if (!this.BattlePawn.IsDisplayed)
            {
                this.UpdateMaterialsVisibility(1f, 0f, fadeDuration, this.battlePawnAlternativeMaterials);
                float time = Time.time;
                this.altVisualIsFadingOut = true;
                this.altVisualFadeOutEndTime = time + fadeDuration;
                this.alternativeVisualsFadeOutEnd = null;
            }
            else
            {
                this.FadeDefaultVisuals(false, fadeDuration);
            }
        }
        return Alteration.Response.Pass;
    }

    public void ActivateDefaultVisuals(bool activate)
    {
        for (int i = 0; i < this.BattlePawnDefaultVisuals.Length; i++)
        {
            this.BattlePawnDefaultVisuals[i].SetActive(activate);
        }
    }

    private void ActivateDefaultVisualsFadeIn()
    {
        this.FadeDefaultVisuals(true, 1f);
    }

    /// <summary>
    /// When fading in, the default objects are activated first so they are present during the fade.
    /// When fading out, ActivateDefaultVisuals is handed to SetVisible as its completion callback,
    /// so the objects' active state is set only when the pawn's visibility update ends.
    /// </summary>
    private void FadeDefaultVisuals(bool visible, float duration)
    {
        if (visible)
        {
            this.ActivateDefaultVisuals(true);
            this.BattlePawn.SetVisible(visible, duration, null);
        }
        else
        {
            this.BattlePawn.SetVisible(visible, duration, new WorldPawn.VisibilityUpdateDoneDelegate(this.ActivateDefaultVisuals));
        }
    }

    private void PerformPawnDeath()
    {
        this.BattlePawn.PerformDeath(true);
    }

    private void SwapVisuals()
    {
        // The flag is toggled first, and its new value picks the direction of the swap.
        this.BattlePawn.IsDisplayed = !this.BattlePawn.IsDisplayed;
        if (!this.BattlePawn.IsDisplayed)
        {
            if (this.BattlePawnAlternativeVisuals != null)
            {
                for (int i = 0; i < this.BattlePawnAlternativeVisuals.Length; i++)
                {
                    this.BattlePawnAlternativeVisuals[i].SetActive(true);
                }
                // The alternative materials fade in from 0 to 1 over 1.5 seconds while the default
                // visuals fade out over 0.1 seconds.
                this.UpdateMaterialsVisibility(0f, 1f, 1.5f, this.battlePawnAlternativeMaterials);
            }
            this.FadeDefaultVisuals(false, 0.1f);
        }
        else
        {
            // Swapping back takes two steps. The alternative materials fade out over 1 second;
            // then Update hides them and ActivateDefaultVisualsFadeIn fades the defaults in over
            // another second, about 2 seconds in all.
            this.UpdateMaterialsVisibility(1f, 0f, 1f, this.battlePawnAlternativeMaterials);
            float time = Time.time;
            this.altVisualIsFadingOut = true;
            this.altVisualFadeOutEndTime = time + 1f;
            this.alternativeVisualsFadeOutEnd = new AlternativeVisualsFadeOutEndDalegate(this.ActivateDefaultVisualsFadeIn);
        }
        // Mecanim events stay enabled only while the default visuals are displayed.
        if (this.BattlePawn.GetComponent<MecanimEventEmitter>() != null)
        {
            this.BattlePawn.GetComponent<MecanimEventEmitter>().enabled = this.BattlePawn.IsDisplayed;
        }
    }

    private void Update()
    {
        if (this.altVisualIsFadingOut)
        {
            float time = Time.time;
            if (time >= this.altVisualFadeOutEndTime)
            {
                // The null check sits in the loop condition, so a pawn with no alternative visuals
                // still reaches the callback.
                for (int i = 0; this.BattlePawnAlternativeVisuals != null && i < this.BattlePawnAlternativeVisuals.Length; i++)
                {
                    this.BattlePawnAlternativeVisuals[i].SetActive(false);
                }
                if (this.alternativeVisualsFadeOutEnd != null)
                {
                    this.alternativeVisualsFadeOutEnd();
                }
                this.altVisualIsFadingOut = false;
            }
        }
    }

    private void UpdateMaterialsVisibility(float currentVisibility, float visibility, float duration, Material[] materials)
    {
        float time = Time.time;
        // Vector layout: x is the target visibility, y the end time, z the starting visibility, w
        // the start time. For example, at Time.time 10, a call with (1, 0, 2) writes (0, 12, 1,
        // 10). Materials without the property are skipped.
        Vector4 visibilityStatus = new Vector4(visibility, time + duration, currentVisibility, time);
        int nameID = Shader.PropertyToID("_VisibilityStatus");
        for (int i = 0; i < materials.Length; i++)
        {
            if (materials[i].HasProperty(nameID))
            {
                materials[i].SetVector(nameID, visibilityStatus);
            }
        }
    }
}
