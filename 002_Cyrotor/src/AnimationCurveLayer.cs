/*
 * Base for layers that drive a component on the world view's camera every frame. Awake leaves the
 * layer disabled. OnLoad then gets the camera controller and the component of type T on its
 * camera. If either one is missing, it logs an error and destroys the layer. Otherwise it enables
 * the layer, so subclass Update code can rely on Target and WorldViewCameraController.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class AnimationCurveLayer<T> : Layer
    where T : UnityEngine.Behaviour
{
    /// <summary>
    /// Gets the camera controller used by <see cref="Target"></see>.
    /// </summary>
    protected IWorldViewCameraController WorldViewCameraController
    {
        get;
        set;
    }

    public T Target
    {
        get;
        private set;
    }

    protected override void Awake()
    {
        base.Awake();

        // The layer stays disabled until OnLoad has found both the controller and Target.
        this.enabled = false;
    }

    protected override IEnumerator OnLoad(WorldViewTechnique worldViewTechnique)
    {
        yield return base.OnLoad(worldViewTechnique);

        this.WorldViewCameraController = worldViewTechnique.WorldView.CameraController as IWorldViewCameraController;
        if (this.WorldViewCameraController == null)
        {
            Diagnostics.LogError("Animation curve layer cannot behave without a camera controller.");
            UnityEngine.Object.Destroy(this);
        }
        else
        {
            this.Target = this.WorldViewCameraController.Camera.GetComponent<T>();
            if (this.Target == null)
            {
                Diagnostics.LogError("Animation curve layer cannot retrieve target component of type '{0}'.", typeof(T));
                UnityEngine.Object.Destroy(this);
            }
            else
            {
                this.enabled = true;
            }
        }
    }
}
