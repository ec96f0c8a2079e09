using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The terrain patch renderer that the "Default" technique gives each patch: it answers the ground's
/// height under a point of the patch from the world's geometry (the highest ground or water triangle),
/// and holds the protections that entities put on their tiles (the vegetation keeps clear of them).
/// The terrain's own meshes are not drawn on the engine stand-in.
/// </summary>
public class DefaultTerrainPatchRenderer : AbstractTerrainPatchRenderer
{
	private readonly List<AbstractTerrainPatchRenderer.Protection> protections = new List<AbstractTerrainPatchRenderer.Protection>();

	private int protectionVersion;

	public DefaultTerrainPatchRenderer() : base((uint)(PrimitiveLayerMask.Terrain | PrimitiveLayerMask.Water), true)
	{
	}

	public override Vector3 AbsoluteWorldPosition()
	{
		return base.WorldPatch.AbsoluteWorldPosition2D;
	}

	/// <summary>
	/// The height of the ground under a point given relative to the patch; false where the world has
	/// no geometry.
	/// </summary>
	public override bool GetYPosition(Vector3 position, ref float result)
	{
		DefaultWorldViewTechnique technique = base.WorldViewTechnique as DefaultWorldViewTechnique;
		if (technique == null || technique.WorldData == null)
		{
			result = 0f;
			return false;
		}

		Vector3 absolute = this.AbsoluteWorldPosition() + position;
		float height = 0f;
		if (technique.WorldData.VerticalPick(technique.WorldMeshes, new Mivetro.Geometry.Vector2(absolute.x, absolute.z), ref height))
		{
			result = height;
			return true;
		}

		result = 0f;
		return false;
	}

	public override void AddProtection(AbstractTerrainPatchRenderer.Protection protection)
	{
		this.protections.Add(protection);
		this.protectionVersion++;
		base.WorldPatch.Invalidate((uint)PrimitiveLayerMask.Vegetation);
	}

	public override void RemoveProtection(AbstractTerrainPatchRenderer.Protection protection)
	{
		if (this.protections.Remove(protection))
		{
			this.protectionVersion++;
			base.WorldPatch.Invalidate((uint)PrimitiveLayerMask.Vegetation);
		}
	}

	/// <summary>
	/// Adds the protections put on the tile.
	/// </summary>
	public override void FillProtection(WorldPosition position, List<AbstractTerrainPatchRenderer.Protection> protections)
	{
		foreach (AbstractTerrainPatchRenderer.Protection protection in this.protections)
		{
			if (protection.Position == position)
			{
				protections.Add(protection);
			}
		}
	}

	public override int ProtectionVersion()
	{
		return this.protectionVersion;
	}
}
