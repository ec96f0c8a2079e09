/*
 * Holds graphics debug switches and a bank of custom shader values, and pushes one slice of that
 * bank to global shader floats.
 */
using System;
using UnityEngine;

public class GameGraphicSettings
{
	public bool DisplayTechnicParameters;
	public bool DisplayShaderParameters;
	public bool DisableInstancing;
	public bool DisableCombineMesh;
	public bool ShowInstancingMeshInScene;
	public bool InstancingVerbose;
	public bool LogGraphicData;
	public bool LogDrawedData;
	public bool UseDebugLookupTexture;
	public bool DisplayAnimationParameters;
	public bool OverrideAnimationTimeWithCustomShaderParameter;
	public int CustomShaderParametersIndex;
	public uint PrimitiveLayerMask = uint.MaxValue;
	public bool StartUnitVanishingImmediatly = true;

	public bool UseCopyOfMaterialThatCouldBeChanged = true;
	/// <summary>
	/// Fifty values form five groups of ten, and SetCustomShaderParameter picks one group.
	/// </summary>
	public float[] CustomShaderParameters = new float[50];

	public bool ClearEveryPatch;
	public bool UseGameObjectToHoldGraphicContent;
	public bool NoCameraCulling;
	public bool FreePatchRendererMemoryASAP;
	public bool GenerateTerrainTextureAtlas;

	public bool DisplayPrimitiveLayerMask;

	public bool ForceCallWorldPatchEachFrameUpdate;
	public bool DontDeactivateObjectInFOW;

	public void SetCustomShaderParameter()
	{
		// The index is clamped to 0..4. For example, 7 becomes 4 and sends elements 40 through 49
		// as _CustomShader0 to _CustomShader9, while -2 becomes group 0 and sends elements 0
		// through 9.
		int shaderIndex = Math.Max(0, Math.Min(4, this.CustomShaderParametersIndex));

		for (int i = 0; i < 10; i++)
		{
			Shader.SetGlobalFloat(string.Format("_CustomShader{0}", i), this.CustomShaderParameters[i + 10 * shaderIndex]);
		}
	}

	public void UpdateSavedSettings(bool updatePrimitiveMask)
	{
	}
}
