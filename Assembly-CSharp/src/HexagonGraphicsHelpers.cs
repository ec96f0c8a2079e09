using System.Collections.Generic;
using Cyrotor.Unity.Math;
using UnityEngine;

/// <summary>
/// Builds the meshes that mark a set of hexagons on the map: FillMesh paints the hexagons themselves (a fan of six
/// triangles each, relative to a patch); FillMeshBoundary draws a band of the given thickness inside the outer edges
/// of the set (the edges whose neighbour is not in the set), each edge cut into segments so the band follows the
/// relief. The vertices lie on the terrain (altitude from the positionning service), moved by the given offset.
/// </summary>
public static class HexagonGraphicsHelpers
{
	public static void FillMesh(Mesh mesh, World world, WorldPatch worldPatch, WorldPosition[] worldPositions, int count, IGlobalPositionningService globalPositionningService)
	{
		List<Vector3> vertices = new List<Vector3>(count * 7);
		List<int> triangles = new List<int>(count * 18);
		float radius = Hexagon.One.Radius;
		for (int index = 0; index < count; index++)
		{
			Vector3 center = globalPositionningService.GetAbsoluteWorldPosition2D(worldPositions[index]);
			int first = vertices.Count;
			vertices.Add(HexagonGraphicsHelpers.OnTerrain(center, -worldPatch.AbsoluteWorldPosition2D, globalPositionningService));
			for (int corner = 0; corner < 6; corner++)
			{
				// Pointy-top hexagons: the corners lie at 30, 90, 150... degrees.
				float angle = Mathf.Deg2Rad * (30f + 60f * corner);
				Vector3 point = center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
				vertices.Add(HexagonGraphicsHelpers.OnTerrain(point, -worldPatch.AbsoluteWorldPosition2D, globalPositionningService));
				triangles.Add(first);
				triangles.Add(first + 1 + (corner + 1) % 6);
				triangles.Add(first + 1 + corner);
			}
		}
		HexagonGraphicsHelpers.SetMesh(mesh, vertices, null, triangles);
	}

	/// <summary>
	/// The center of the set is the hexagon at origin; orderingPrimitive is written into the first UV channel of every
	/// vertex (the order in which the border shaders draw overlapping outlines).
	/// </summary>
	public static void FillMeshBoundary(Mesh mesh, World world, WorldPosition origin, IList<WorldPosition> worldPositions, float thickness, int edgeSubdivisions, Color color, Vector3 offset, IGlobalPositionningService globalPositionningService, int orderingPrimitive)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<int> triangles = new List<int>();
		float radius = Hexagon.One.Radius;
		float innerRadius = Mathf.Max(0f, radius - thickness);
		int segments = Mathf.Max(1, edgeSubdivisions);
		HashSet<WorldPosition> set = new HashSet<WorldPosition>(worldPositions);
		foreach (WorldPosition position in set)
		{
			Vector3 center = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(position.Row, position.Column);
			for (int direction = 0; direction < 6; direction++)
			{
				WorldPosition neighbour = WorldPosition.GetNeighbourTile(position, (WorldOrientation)direction, 1);
				if (set.Contains(WorldPosition.GetValidPosition(neighbour, world.WorldParameters)))
				{
					continue;
				}
				// The shared edge is perpendicular to the way to the neighbour, its corners 30 degrees on each side.
				Vector3 toNeighbour = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(neighbour.Row, neighbour.Column) - center;
				float angle = Mathf.Atan2(toNeighbour.z, toNeighbour.x);
				Vector3 cornerA = new Vector3(Mathf.Cos(angle - Mathf.PI / 6f), 0f, Mathf.Sin(angle - Mathf.PI / 6f));
				Vector3 cornerB = new Vector3(Mathf.Cos(angle + Mathf.PI / 6f), 0f, Mathf.Sin(angle + Mathf.PI / 6f));
				for (int segment = 0; segment <= segments; segment++)
				{
					Vector3 direction2D = Vector3.Lerp(cornerA, cornerB, (float)segment / segments);
					vertices.Add(HexagonGraphicsHelpers.OnTerrain(center + direction2D * radius, offset, globalPositionningService));
					vertices.Add(HexagonGraphicsHelpers.OnTerrain(center + direction2D * innerRadius, offset, globalPositionningService));
					colors.Add(color);
					colors.Add(color);
					if (segment > 0)
					{
						int last = vertices.Count - 1;
						triangles.Add(last - 3);
						triangles.Add(last - 1);
						triangles.Add(last - 2);
						triangles.Add(last - 2);
						triangles.Add(last - 1);
						triangles.Add(last);
					}
				}
			}
		}
		HexagonGraphicsHelpers.SetMesh(mesh, vertices, colors, triangles);
		Vector2[] uv = new Vector2[vertices.Count];
		for (int index = 0; index < uv.Length; index++)
		{
			uv[index] = new Vector2(orderingPrimitive, 0f);
		}
		mesh.uv = uv;
	}

	private static Vector3 OnTerrain(Vector3 absolutePosition2D, Vector3 offset, IGlobalPositionningService globalPositionningService)
	{
		absolutePosition2D.y = globalPositionningService.GetAltitudeFromAbsoluteWorldPosition(absolutePosition2D);
		return absolutePosition2D + offset;
	}

	private static void SetMesh(Mesh mesh, List<Vector3> vertices, List<Color> colors, List<int> triangles)
	{
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		if (colors != null)
		{
			mesh.colors = colors.ToArray();
		}
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
}
