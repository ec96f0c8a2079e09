using System;
using UnityEngine;

/// <summary>
/// Writes instances into instanced-mesh blocks: the instance's mesh type, then its values, each float
/// as one Color32 pixel holding its four bytes, in the order the shader reads them.
/// </summary>
public static class InstanciedMeshHelpers
{
	/// <summary>
	/// Position (3), forward on the ground (2), vertical scale (1).
	/// </summary>
	public static readonly int PositionForwardScaleZPixelsPerInstance = 6;

	/// <summary>
	/// Position (3), texture coordinates (2), world scale (1), texture scale (1).
	/// </summary>
	public static readonly int PositionTexCoordWorldScaleTextureScalePixelsPerInstance = 7;

	/// <summary>
	/// Position (3), texture offset (2), texture scale (2), letter size (2).
	/// </summary>
	public static readonly int LetterPixelsPerInstance = 9;

	public static void AddInstance(InstanciedMeshHolders holders, InstanciedMeshBlock block, Vector3 position, Vector2 forward, float scale, int meshIndex)
	{
		InstanciedMeshHelpers.Begin(holders, block, meshIndex, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
		InstanciedMeshHelpers.Write(block, position.x, position.y, position.z, forward.x, forward.y, scale);
	}

	public static void AddInstance(InstanciedMeshHolders holders, InstanciedMeshBlock block, Vector3 position, Vector2 texCoord, float worldScale, float textureScale, int meshIndex)
	{
		InstanciedMeshHelpers.Begin(holders, block, meshIndex, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
		InstanciedMeshHelpers.Write(block, position.x, position.y, position.z, texCoord.x, texCoord.y, worldScale, textureScale);
	}

	public static void AddLetterInstance(InstanciedMeshHolders holders, InstanciedMeshBlock block, Vector3 position, Vector2 textureOffset, Vector2 textureScale, Vector2 size, int meshIndex)
	{
		InstanciedMeshHelpers.Begin(holders, block, meshIndex, InstanciedMeshHelpers.LetterPixelsPerInstance);
		InstanciedMeshHelpers.Write(block, position.x, position.y, position.z, textureOffset.x, textureOffset.y, textureScale.x, textureScale.y, size.x, size.y);
	}

	private static void Begin(InstanciedMeshHolders holders, InstanciedMeshBlock block, int meshIndex, int pixelsPerInstance)
	{
		if (block.PixelsPerInstance != pixelsPerInstance || holders.GetPixelsPerInstance(meshIndex) != pixelsPerInstance)
		{
			throw new ArgumentException(string.Format("The block ({0} pixels) or the mesh type {1} does not take instances of {2} pixels.", block.PixelsPerInstance, meshIndex, pixelsPerInstance));
		}

		block.MeshIndices.Add(meshIndex);
	}

	private static void Write(InstanciedMeshBlock block, params float[] values)
	{
		foreach (float value in values)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			block.MeshColors.Add(new Color32(bytes[0], bytes[1], bytes[2], bytes[3]));
		}
	}
}
