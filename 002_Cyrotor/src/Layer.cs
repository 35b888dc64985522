using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base fading layer: time runs between 0 and transitionDuration, and its ratio is the opacity that
/// subclasses react to.
/// </summary>
[Serializable]
public class Layer : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Occurs when the fade in sequence starts.
    /// </summary>
    public event EventHandler<EventArgs> FadeInBegin;

    /// <summary>
    /// Occurs when the fade out sequence starts.
    /// </summary>
    public event EventHandler<EventArgs> FadeOutBegin;

    /// <summary>
    /// Occurs when the fade in sequence stops.
    /// </summary>
    public event EventHandler<EventArgs> FadeInComplete;

    /// <summary>
    /// Occurs when the fade out sequence stops.
    /// </summary>
    public event EventHandler<EventArgs> FadeOutComplete;

    [SerializeField]
    private float transitionDuration = 1f;

    public string[] ActiveZoomDescriptorNames;

    public string LayerName;

    private float time;

    /// <summary>
    /// Gets an opacity between 0 and 1, where 0 represents a transition that has not begun and 1 represents a transition that has been completed.
    /// </summary>
    public float Opacity
    {
        get
        {
            // With a 2 s duration and 0.5 s elapsed, opacity is 0.25.
            return this.time / this.transitionDuration;
        }
    }

    /// <summary>
    /// Gets the direction of the transition: <c>1</c> means fading in; <c>0</c> means that no transition is being processed; <c>-1</c> means fading out.
    /// </summary>
    protected int Direction
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the transition duration, in seconds.
    /// </summary>
    protected float TransitionDuration
    {
        get
        {
            return this.transitionDuration;
        }
    }

    /// <summary>
    /// Called when the current zoom descriptor changes.
    /// </summary>
    /// <param name="newZoomDescriptor">The new zoom descriptor.</param>
    /// <param name="oldZoomDescriptor">The old zoom descriptor.</param>
    public void CurrentZoomDescriptorChange(StaticString newZoomDescriptor, StaticString oldZoomDescriptor)
    {
        // With no names set, zoom changes are ignored and the layer keeps its current opacity and
        // direction.
        if (ActiveZoomDescriptorNames == null || ActiveZoomDescriptorNames.Length == 0)
        {
            return;
        }

        // Each name is converted to StaticString before it is compared with the new descriptor.
        if (Array.Exists(ActiveZoomDescriptorNames, (string zoomDescriptorName) => { return (StaticString)zoomDescriptorName == newZoomDescriptor; }) == true)
        {
            // Skipped when the layer is fully shown and not fading out, so FadeInBegin is not
            // raised again for a visible layer.
            if (this.Opacity != 1f || this.Direction < 0)
            {
                this.Direction = 1;

                this.OnFadeInBegin();
            }
        }
        else if (this.Opacity > 0f || this.Direction > 0)
        {
            // Only fades out if something is visible or a fade in is under way; a hidden idle
            // layer raises no event.
            this.Direction = -1;

            this.OnFadeOutBegin();
        }
    }

    /// <summary>
    /// Loads the layer.
    /// </summary>
    public IEnumerator Load(WorldViewTechnique worldViewTechnique)
    {
        yield return this.OnLoad(worldViewTechnique);
    }

    /// <summary>
    /// Updates the opacity of this layer instance; the elapsed time is processed.
    /// </summary>
    protected virtual void OnFade()
    {
    }

    /// <summary>
    /// Called when the fade in sequence has finished.
    /// </summary>
    protected virtual void OnFadeInComplete()
    {
        if (this.FadeInComplete != null)
        {
            this.FadeInComplete(this, new EventArgs());
        }
    }

    /// <summary>
    /// Called when the fade in sequence has started.
    /// </summary>
    protected virtual void OnFadeInBegin()
    {
        if (this.FadeInBegin != null)
        {
            this.FadeInBegin(this, new EventArgs());
        }
    }

    /// <summary>
    /// Called when the fade out sequence has finished.
    /// </summary>
    protected virtual void OnFadeOutComplete()
    {
        if (this.FadeOutComplete != null)
        {
            this.FadeOutComplete(this, new EventArgs());
        }
    }

    /// <summary>
    /// Called when the fade out sequence has started.
    /// </summary>
    protected virtual void OnFadeOutBegin()
    {
        if (this.FadeOutBegin != null)
        {
            this.FadeOutBegin(this, new EventArgs());
        }
    }

    /// <summary>
    /// Called when the layer is loaded.
    /// </summary>
    protected virtual IEnumerator OnLoad(WorldViewTechnique worldViewTechnique)
    {
        yield break;
    }

    protected override void Awake()
    {
        base.Awake();

        this.Direction = 0;
    }

    protected virtual void Update()
    {
        if (this.Direction != 0)
        {
            // A reversed fade continues from the current time instead of restarting. For example,
            // a fade reversed at opacity 0.5 goes back down from 0.5.
            this.time += Time.deltaTime * this.Direction;

            if (this.Direction > 0)
            {
                if (this.time >= this.transitionDuration)
                {
                    // Clamping makes Opacity end at exactly 1. Direction is cleared before the
                    // event so handlers see the layer as idle.
                    this.time = this.transitionDuration;
                    this.Direction = 0;
                    this.OnFadeInComplete();
                }
            }
            else if (this.Direction < 0)
            {
                if (this.time <= 0f)
                {
                    this.time = 0f;
                    this.Direction = 0;
                    this.OnFadeOutComplete();
                }
            }

            // Also runs on the completing frame after clamping, so subclasses receive the final 0
            // or 1.
            this.OnFade();
        }
    }
}
