using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The terrain patch renderer that the "Default" technique gives each patch: it answers the ground's
/// height under a point of the patch from the world's geometry (the highest ground or water triangle),
/// and holds the protections that entities put on their tiles (the vegetation keeps clear of them).
/// Each frame, while the patch is in view, it meets the camera's mouse ray with its ground and hands the
/// hit to the world cursor's pick. The terrain's own meshes are not drawn on the engine stand-in.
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

	public override bool EachFrameUpdate(Camera camera, uint layerMask, bool isInVisibleZone, bool patchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, List<Primitive.DrawLog> optionalDrawLog)
	{
		if (isInVisibleZone)
		{
			this.PickMouse(camera.ScreenPointToRay(Input.mousePosition));
		}

		return base.EachFrameUpdate(camera, layerMask, isInVisibleZone, patchExplored, patchExplorationChanged, patchVisibilityChanged, optionalDrawLog);
	}

	/// <summary>
	/// Meets the ray with each ground or water triangle of the patch's terrain mesh (the parts whose box the
	/// ray crosses); the world cursor keeps the hit nearest the camera over all the patches.
	/// </summary>
	private void PickMouse(Ray ray)
	{
		DefaultWorldViewTechnique technique = base.WorldViewTechnique as DefaultWorldViewTechnique;
		if (technique == null)
		{
			return;
		}

		int pickMask = Mivetro.Geometry.WorldMeshes.EncodingValues.PickMaskGround | Mivetro.Geometry.WorldMeshes.EncodingValues.PickMaskWater;
		foreach (Mivetro.Geometry.Mesh mesh in technique.GetSurfacePatchData(base.WorldPatch.RowIndex, base.WorldPatch.ColumnIndex).MeshList)
		{
			if (mesh.MeshType != Mivetro.Geometry.WorldMeshes.EncodingValues.MeshTypeTerrain)
			{
				continue;
			}

			foreach (Mivetro.Geometry.Mesh.SubMesh subMesh in mesh.SubMeshes)
			{
				if ((subMesh.PickMask & pickMask) == 0)
				{
					continue;
				}

				for (int part = 0; part + 1 < subMesh.SubPartTriangleIndices.Length; part++)
				{
					Vector3 boxMin = new Vector3(subMesh.SubPartBBox[part * 2].X, subMesh.SubPartBBox[part * 2].Y, subMesh.SubPartBBox[part * 2].Z);
					Vector3 boxMax = new Vector3(subMesh.SubPartBBox[part * 2 + 1].X, subMesh.SubPartBBox[part * 2 + 1].Y, subMesh.SubPartBBox[part * 2 + 1].Z);
					if (!new Bounds((boxMin + boxMax) * 0.5f, boxMax - boxMin).IntersectRay(ray))
					{
						continue;
					}

					for (int triangle = subMesh.SubPartTriangleIndices[part]; triangle < subMesh.SubPartTriangleIndices[part + 1]; triangle++)
					{
						Mivetro.Geometry.Vector3 p0 = mesh.Vertices[subMesh.Indices[triangle * 3]];
						Mivetro.Geometry.Vector3 p1 = mesh.Vertices[subMesh.Indices[triangle * 3 + 1]];
						Mivetro.Geometry.Vector3 p2 = mesh.Vertices[subMesh.Indices[triangle * 3 + 2]];
						Mivetro.Geometry.Vector3 normal = Mivetro.Geometry.Vector3.NormalizeReplaceIfNull(Mivetro.Geometry.Vector3.Cross(p1 - p0, p2 - p0), new Mivetro.Geometry.Vector3(0f, 1f, 0f));
						Plane plane = new Plane(new Vector3(normal.X, normal.Y, normal.Z), -Mivetro.Geometry.Vector3.Dot(normal, p0));
						float distance;
						if (!plane.Raycast(ray, out distance))
						{
							continue;
						}

						Vector3 hit = ray.GetPoint(distance);
						if (Mivetro.Geometry.MathHelper.IsInTriangle2D(new Mivetro.Geometry.Vector2(hit.x, hit.z), p0.XZ(), p1.XZ(), p2.XZ()))
						{
							WorldCursor.SetMousePickedPositionIFN(hit, distance);
						}
					}
				}
			}
		}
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
