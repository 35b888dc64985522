using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blends global shader values from the NotActif set at opacity 0 to the Actif set at opacity 1.
/// </summary>
public class ShaderParameterLayer : Layer
{
    public string ShaderParameterNameFloat;

    public float ValueFloatActif;

    public float ValueFloatNotActif;

    public string ShaderParameterNameVector;

    public Vector4 ValueVectorActif;

    public Vector4 ValueVectorNotActif;

    public string ShaderParameterNameColor;

    public Color ValueColorActif;

    public Color ValueColorNotActif;

    /// <summary>
    /// An id of -1 means that parameter is disabled. Real ids are set only in OnLoad.
    /// </summary>
    private int shaderParameterNameFloatId = -1;
              
    private int shaderParameterNameVectorId = -1;
              
    private int shaderParameterNameColorId = -1;

    protected override IEnumerator OnLoad(WorldViewTechnique worldViewTechnique)
    {
        // The ids must be extracted before the current opacity is applied, so the globals are
        // correct even before any fade.
        yield return base.OnLoad(worldViewTechnique);

        // extract shader name ids
        ExtractShaderPropertyId();

        // apply opacity
        ApplyShaderParameter(Opacity);
    }

    /// <summary>
    /// Restores the NotActif values to the globals when the layer goes away.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // apply null opacity
        ApplyShaderParameter(0);
    }

    protected override void OnFade()
    {
        base.OnFade();

        // apply opacity
        ApplyShaderParameter(Opacity);
    }

    /// <summary>
    /// An empty name disables its parameter.
    /// </summary>
    private void ExtractShaderPropertyId()
    {
        // named parameter is enabled
        if (ShaderParameterNameFloat.Length > 0)
        {
            // extract Float id
            shaderParameterNameFloatId = Shader.PropertyToID(ShaderParameterNameFloat);
        }
        else
        {
            shaderParameterNameFloatId = -1;
        }

        // named parameter is enabled
        if (ShaderParameterNameVector.Length > 0)
        {
            // extract Vector id
            shaderParameterNameVectorId = Shader.PropertyToID(ShaderParameterNameVector);
        }
        else
        {
            shaderParameterNameVectorId = -1;
        }

        // named parameter is enabled
        if (ShaderParameterNameColor.Length > 0)
        {
            // extract Color id
            shaderParameterNameColorId = Shader.PropertyToID(ShaderParameterNameColor);
        }
        else
        {
            shaderParameterNameColorId = -1;
        }
    }

    private void ApplyShaderParameter(float opacity)
    {
        // named parameter is enabled
        if (shaderParameterNameVectorId != -1)
        {
            // set shader Vector property value
            Vector4 value = opacity * ValueVectorActif + (1f - opacity) * ValueVectorNotActif;
            // Same linear blend as the float, applied to each component.
            Shader.SetGlobalVector(shaderParameterNameVectorId, value);
        }

        // named parameter is enabled
        if (shaderParameterNameFloatId != -1)
        {
            // set shader Float property value
            float value = opacity * ValueFloatActif + (1f - opacity) * ValueFloatNotActif;
            // With Actif 10, NotActif 2 and opacity 0.25, the result is 2.5 + 1.5 = 4.
            Shader.SetGlobalFloat(shaderParameterNameFloatId, value);
        }

        // named parameter is enabled
        if (shaderParameterNameColorId != -1)
        {
            // set shader Color property value
            Color value = opacity * ValueColorActif + (1f - opacity) * ValueColorNotActif;
            Shader.SetGlobalColor(shaderParameterNameColorId, value);
        }
    }
}
