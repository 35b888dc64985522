/*
 * Camera image effect that blits each frame through a material and passes an intensity in the x of
 * the "_Status" vector. Activate sets full intensity, and DeactivateAndFade lowers it each
 * rendered frame until it reaches 0, at which point the component disables itself. Without a
 * material, Start turns the component off.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FullScreenPostProcessEffectWithFadeOff : MonoBehaviour
{
    public float HideDuration;

    [SerializeField]
    private Material material;

    private static readonly string StatusShaderParamName = "_Status";
    /// <summary>
    /// Shared by all instances, so the property ID is looked up once; -1 means it has not been
    /// resolved yet.
    /// </summary>
    private static int statusShaderParamId = -1;

    private Material materialToUse;
    /// <summary>
    /// Starts true, so the effect fades out unless Activate is called.
    /// </summary>
    private bool deactivated = true;

    private float intensity = 1f;

    public void Activate()
    {
        // Enabling triggers OnEnable, which also resets intensity to 1.
        enabled = true;
        deactivated = false;
        intensity = 1f;
    }

    public void DeactivateAndFade()
    {
        deactivated = true;
    }

    public void OnDisable()
    {
        intensity = 0f;
    }

    public void Start()
    {
        if (material == null)
        {
            enabled = false;
        }
        else
        {
            if (FullScreenPostProcessEffectWithFadeOff.statusShaderParamId == -1)
            {
                FullScreenPostProcessEffectWithFadeOff.statusShaderParamId = Shader.PropertyToID(FullScreenPostProcessEffectWithFadeOff.StatusShaderParamName);
            }
            if (GameManager.Preferences.GameGraphicSettings.UseCopyOfMaterialThatCouldBeChanged)
            {
                materialToUse = new Material(material);
            }
            else
            {
                materialToUse = material;
            }
        }
    }

    public void OnEnable()
    {
        intensity = 1f;
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (deactivated)
        {
            float deltaTime = Time.deltaTime;
            // The 0.001 floor avoids dividing by zero; with HideDuration 0.5 and deltaTime 0.02
            // the step is 0.04, so the fade takes 25 frames.
            float fadeStep = deltaTime / Math.Max(0.001f, HideDuration);
            intensity = Math.Max(intensity - fadeStep, 0f);
        }
        if (materialToUse != null)
        {
            materialToUse.SetVector(FullScreenPostProcessEffectWithFadeOff.statusShaderParamId, new Vector4(intensity, 0f, 0f, 0f));
            Graphics.Blit(source, destination, materialToUse);
        }
        // The clamp above makes the value land exactly on 0, so this comparison ends the fade.
        if (intensity == 0f)
        {
            enabled = false;
        }
    }
}
