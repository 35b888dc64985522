/*
 * Holds rendering and debug-display switches as public fields that other code reads and sets
 * directly. Every flag defaults to false except StartUnitVanishingImmediatly and
 * UseCopyOfMaterialThatCouldBeChanged, and the primitive layer mask starts with all bits set.
 * SetCustomShaderParameter pushes one bank of ten custom shader values to global shader floats.
 */
using System;
using UnityEngine;

public class GameGraphicSettings
{
    public bool DisplayTechnicParameters;

    public bool DisplayInternalParameters;

    public bool DisplayInternalGenerationParameters;

    public bool DisplayInternalTools;

    public bool ClearEveryPatch;

    public bool UseGameObjectToHoldGraphicContent;

    public bool NoCameraCulling;

    public bool ForceCameraCulling;

    public bool FreePatchRendererMemoryASAP;

    public bool GenerateTerrainTextureAtlas;

    public bool GenerateBattleIconsTextureAtlas;

    public bool GenerateStandardTextureAtlas;

    public bool LoadNotPackedRoadPrefab;

    public bool GeneratePackedRoadPrefab;

    public bool DisplayPrimitiveLayerMask;

    public ulong PrimitiveLayerMask = ulong.MaxValue;

    public bool ForceCallWorldPatchEachFrameUpdate;

    public bool DontDeactivateObjectInFOW;

    public bool UseGOTEffect;

    public bool OverrideGOTEffectTimer;

    public bool DisplayShaderParameters;

    public bool EnableAlternativeRendering;

    public bool DisableInstancing;

    public bool DisableRoadPacking;

    public bool ShowInstancingMeshInScene;

    public bool ShowPrimitiveMeshInScene;

    public bool InstancingVerbose;

    public bool LogGraphicData;

    public bool LogDrawedData;

    public bool StartUnitVanishingImmediatly = true;

    public bool UseCopyOfMaterialThatCouldBeChanged = true;

    public bool UseDebugLookupTexture;

    public bool DisableKerning;

    public bool ShowDebugPatchInfo;

    public bool DisplayPatchIndex;

    public bool DisplayHexaIndex;

    public bool DisplayHexaWaterType;

    public bool DisplayDebugRoad;

    public bool DisplayRegionIndex;

    public bool DisplayContinentId;

    public bool DisplayStatistics;

    public bool CustomTemporary0;

    public bool CustomTemporary1;

    public bool CustomTemporary2;

    public bool CustomTemporary3;

    public bool DisplayAnimationParameters;

    public bool OverrideAnimationTimeWithCustomShaderParameter;

    public bool ShowOnlyRemainingArmor;

    public bool RemoveArmorBarWhenNoMoreArmor;

    /// <summary>
    /// Fifty values laid out as five consecutive banks of ten. SetCustomShaderParameter reads only
    /// the bank chosen by CustomShaderParametersIndex.
    /// </summary>
    public float[] CustomShaderParameters = new float[50];

    public int CustomShaderParametersIndex;

    public void SetCustomShaderParameter()
    {
        // Clamping the bank index to 0..4 keeps reads inside the 50 entries. An index of 7 becomes
        // 4 and reads entries 40 to 49.
        var index = Math.Max(0, Math.Min(4, this.CustomShaderParametersIndex));
        for (int i = 0; i < 10; i++)
        {
            // The global names run from _CustomShader0 to _CustomShader9 whatever the bank. With
            // index 2, _CustomShader3 receives entry 23.
            Shader.SetGlobalFloat(string.Format("_CustomShader{0}", i), this.CustomShaderParameters[i + 10 * index]);
        }
    }

    public void UpdateSavedSettings(bool updatePrimitiveMask)
    {
    }
}
