/*
 * Turns mouse clicks into a preview of a battle zone drawn as translucent hexagon overlays on the
 * world map. A left click moves the zone's center to the highlighted tile, and a right click turns
 * the zone one orientation step. Any click then rebuilds a 4 by 4 battle area and two 3 by 3
 * deployment areas. The world and positioning service are fetched on first use and cached. Each
 * rebuild first destroys the previous overlays with their meshes and materials. It then creates
 * three new objects under the world patch that holds the center, each with a mesh from
 * GenerateMesh.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;
using Collections = System.Collections.Generic;

[ToutePourrite]
public class BattleGroundCursor : WorldCursor
{
	public const short BattleZoneDepthSize = 3;

	public const short BattleZoneSideSize = 3;

	/// <summary>
	/// Starts at its default value and persists across rebuilds; only a right click changes it.
	/// </summary>
	private WorldOrientation battleZoneOrientation;

	private DeploymentArea attackerDeploymentArea;

	private DeploymentArea defenderDeploymentArea;

	private BattleArea battleArea;

	private World world;

	private IGlobalPositionningService positionningService;

	/// <summary>
	/// Starts invalid, so no overlay is built until a left click sets a highlighted position.
	/// </summary>
	private WorldPosition center = WorldPosition.Invalid;

	/// <summary>
	/// Each overlay owns a mesh and a material created in GenerateGeometry, which
	/// DestroyOverlayAssets releases before the object itself is destroyed.
	/// </summary>
	private GameObject battleGround1GameObject;
	private GameObject battleGround2GameObject;
	private GameObject battleZoneGameObject;

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		if (mouseButton == MouseButton.Left)
		{
			this.center = WorldCursor.HighlightedWorldPosition;
		}
		else if (mouseButton == MouseButton.Right)
		{
			// A right click keeps the current center and only turns the zone, so the rebuild
			// redraws the same spot in the new direction.
			this.battleZoneOrientation = WorldOrientationExtension.Rotate(this.battleZoneOrientation, 1);
		}
		// Runs after every button, including ones that change nothing, so the overlays are always
		// recreated.
		this.RegenerateBattleZone();
	}
	private void RegenerateBattleZone()
	{
		// Assumes the game service's Game is a Game instance; the world is looked up once and
		// reused.
		if (this.world == null)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game game = gameService.Game as Game;
			this.world = game.World;
		}
		// Stays null, and is retried on the next click, while the current view is not a WorldView
		// with a technique.
		if (this.positionningService == null)
		{
			IViewService viewService = Services.GetService<IViewService>();
			WorldView worldView = viewService.CurrentView as WorldView;
			if (worldView != null && worldView.CurrentWorldViewTechnique != null)
			{
				this.positionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
			}
		}
		// With no valid center, the old overlays are left in place and nothing is rebuilt.
		if (!this.center.IsValid)
		{
			return;
		}
		this.battleArea = new BattleArea(this.center, this.battleZoneOrientation, 4, 4, this.world.WorldParameters);
		this.attackerDeploymentArea = new DeploymentArea(this.center, this.battleZoneOrientation, this.world.WorldParameters);
		this.attackerDeploymentArea.Initialize(3, 3);
		WorldOrientation orientation = WorldOrientationExtension.Rotate(this.battleZoneOrientation, 3);
		// The defender area is anchored on the center's neighbour one step along the zone
		// orientation, not on the center, and uses the orientation turned three steps.
		WorldPosition neighbourTile = WorldPosition.GetNeighbourTile(this.center, this.battleZoneOrientation, 1);
		this.defenderDeploymentArea = new DeploymentArea(neighbourTile, orientation, this.world.WorldParameters);
		this.defenderDeploymentArea.Initialize(3, 3);


		// Meshes and materials made with new are separate assets that destroying the GameObject
		// does not free, so they are released first, while the components that reference them
		// still exist.
		BattleGroundCursor.DestroyOverlayAssets(this.battleZoneGameObject);
		BattleGroundCursor.DestroyOverlayAssets(this.battleGround1GameObject);
		BattleGroundCursor.DestroyOverlayAssets(this.battleGround2GameObject);
		UnityEngine.Object.DestroyImmediate(this.battleZoneGameObject);
		UnityEngine.Object.DestroyImmediate(this.battleGround1GameObject);
		UnityEngine.Object.DestroyImmediate(this.battleGround2GameObject);
		this.GenerateGeometry();
	}
	/// <summary>
	/// A null overlay, as before the first rebuild, is skipped; otherwise the object is expected to
	/// carry the MeshFilter and MeshRenderer that GenerateGeometry adds.
	/// </summary>
	private static void DestroyOverlayAssets(GameObject overlay)
	{
		if (overlay == null)
		{
			return;
		}
		Mesh mesh = overlay.GetComponent<MeshFilter>().sharedMesh;
		if (mesh != null)
		{
			UnityEngine.Object.DestroyImmediate(mesh);
		}
		Material material = overlay.GetComponent<MeshRenderer>().sharedMaterial;
		if (material != null)
		{
			UnityEngine.Object.DestroyImmediate(material);
		}
	}
	/// <summary>
	/// Builds three overlays the same way, each parented to the patch holding the center so the
	/// patch-local coordinates from GenerateMesh line up. The battle zone sits 0.02 above the
	/// terrain and both deployment areas at 0.05, so they draw over it.
	/// </summary>
	private void GenerateGeometry()
	{
		WorldPatch worldPatch = this.positionningService.GetWorldPatch(this.center);
		this.battleZoneGameObject = new GameObject("BattleGround");
		MeshRenderer meshRenderer = this.battleZoneGameObject.AddComponent<MeshRenderer>();
		meshRenderer.material = new Material(Shader.Find("Transparent/Diffuse"));
		// Green at 20% opacity for the battle area; the deployment areas below use blue and red at
		// 50%.
		meshRenderer.material.color = new Color(0f, 1f, 0f, 0.2f);
		MeshFilter meshFilter = this.battleZoneGameObject.AddComponent<MeshFilter>();
		meshFilter.mesh = this.GenerateMesh(worldPatch, this.battleArea);
		this.battleZoneGameObject.transform.parent = worldPatch.transform;
		this.battleZoneGameObject.transform.localPosition = new Vector3(0f, 0.02f, 0f);

		this.battleGround1GameObject = new GameObject("BattleGround1");
		meshRenderer = this.battleGround1GameObject.AddComponent<MeshRenderer>();
		meshRenderer.material = new Material(Shader.Find("Transparent/Diffuse"));
		meshRenderer.material.color = new Color(0f, 0f, 1f, 0.5f);
		meshFilter = this.battleGround1GameObject.AddComponent<MeshFilter>();
		meshFilter.mesh = this.GenerateMesh(worldPatch, this.attackerDeploymentArea);
		this.battleGround1GameObject.transform.parent = worldPatch.transform;
		this.battleGround1GameObject.transform.localPosition = new Vector3(0f, 0.05f, 0f);

		this.battleGround2GameObject = new GameObject("BattleGround2");
		meshRenderer = this.battleGround2GameObject.AddComponent<MeshRenderer>();
		meshRenderer.material = new Material(Shader.Find("Transparent/Diffuse"));
		meshRenderer.material.color = new Color(1f, 0f, 0f, 0.5f);
		meshFilter = this.battleGround2GameObject.AddComponent<MeshFilter>();
		meshFilter.mesh = this.GenerateMesh(worldPatch, this.defenderDeploymentArea);
		this.battleGround2GameObject.transform.parent = worldPatch.transform;
		this.battleGround2GameObject.transform.localPosition = new Vector3(0f, 0.05f, 0f);
	}
	/// <summary>
	/// Returns null with no patch. Otherwise it emits one flat hexagon per position the area
	/// reports as contained: six vertices at the tile's height-map elevation and four triangles
	/// fanning from vertex 0.
	/// </summary>
	private Mesh GenerateMesh(WorldPatch patchParent, IWorldArea worldArea)
	{
		if (patchParent == null)
		{
			return null;
		}
		WorldPosition[] worldPositions = worldArea.GetWorldPositions(this.world.WorldParameters);
		UnityEngine.Vector2[] corners = new UnityEngine.Vector2[6];
		// Corners sit at 30° plus multiples of 60° (30, 90, 150, 210, 270, 330), so the hexagon
		// has a vertex pointing along each z direction.
		for (int i = 0; i < 6; i++)
		{
			corners[i].x = Cyrotor.Unity.Math.Hexagon.One.Radius * Mathf.Cos(0.523598766f + (float)i * Mathf.PI / 3f);
			corners[i].y = Cyrotor.Unity.Math.Hexagon.One.Radius * Mathf.Sin(0.523598766f + (float)i * Mathf.PI / 3f);
		}
		// Faces de l'hexagone
		int[] triangleIndices = new int[]
		{
			0,
			2,
			1,
			0,
			3,
			2,
			0,
			4,
			3,
			0,
			5,
			4
		};
		// Half the distance across flats, R·cos 30°; for R = 1 this is about 0.866, so
		// neighbouring columns are 1.732 apart.
		float halfWidth = Cyrotor.Unity.Math.Hexagon.One.Radius * Mathf.Cos(0.523598766f);
		int vertexOffset = 0;
		// Capacities assume every position is kept; positions that fail Contains simply leave them
		// unused.
		Collections.List<Vector3> vertices = new Collections.List<Vector3>(6 * worldPositions.Length);
		Collections.List<int> triangles = new Collections.List<int>(triangleIndices.Length * worldPositions.Length);
		Collections.List<Vector2> uvs = new Collections.List<Vector2>(6 * worldPositions.Length);
		Collections.List<Color> colors = new Collections.List<Color>(6 * worldPositions.Length);
		// mapWidth and mapHeight are the full map width and height, used to scale each vertex into 0..1 UVs
		// across the map.
		float mapWidth = Cyrotor.Unity.Math.Hexagon.One.Width * (float)this.world.WorldParameters.Columns + Cyrotor.Unity.Math.Hexagon.One.Width / 2f;
		float mapHeight = Cyrotor.Unity.Math.Hexagon.One.Side * (float)this.world.WorldParameters.Rows + Cyrotor.Unity.Math.Hexagon.One.Radius / 2f;
		Vector2 uv = Vector2.zero;
		// Heights are read as signed bytes and scaled by ElevationHeight to give each hexagon's y.
		Cyrotor.Utilities.Maps.GridMap<sbyte> gridMap = this.world.Atlas.GetMap(WorldAtlas.Maps.Height) as Cyrotor.Utilities.Maps.GridMap<sbyte>;
		for (int i = 0; i < worldPositions.Length; i++)
		{
			WorldPosition worldPosition = worldPositions[i];
			if (worldArea.Contains(worldPosition, this.world.WorldParameters))
			{
				// Coordinates are relative to the patch's first tile. With R = 1, column 5 of
				// patch column 0 gives x = 5·1.732 + 0.866 = 9.526, and row 3 gives z = 3·1.5 + 1
				// = 5.5.
				float[] planarPosition = new float[]
				{
					(float)(worldPosition.Column - patchParent.ColumnIndex * WorldView.NumberOfHexagonsPerPatchAlongX) * halfWidth * 2f + halfWidth,
					(float)(worldPosition.Row - patchParent.RowIndex * WorldView.NumberOfHexagonsPerPatchAlongY) * 1.5f * Cyrotor.Unity.Math.Hexagon.One.Radius + Cyrotor.Unity.Math.Hexagon.One.Radius
				};
				// Odd rows are shifted half a hex along x; in the example row 3 is odd, so x
				// becomes 10.392.
				if (worldPosition.Row % 2 != 0)
				{
					planarPosition[0] += halfWidth;
				}
				Vector3 elevatedPosition;
				elevatedPosition.x = planarPosition[0];
				// The grid map is indexed row first, then column.
				elevatedPosition.y = (float)gridMap.GetValue((int)worldPosition.Row,(int)worldPosition.Column) * WorldView.ElevationHeight;
				elevatedPosition.z = planarPosition[1];
				// Vertex colours are all white, so the visible tint comes from the material
				// colour.
				Color color = Color.white;
				for (int j = 0; j < 6; j++)
				{
					Vector3  vertex;
					vertex.x = elevatedPosition.x + corners[j].x;
					vertex.y = elevatedPosition.y;
					vertex.z = elevatedPosition.z + corners[j].y;
					vertices.Add(vertex);
					// Patch-local positions are divided by the whole map size to give the UVs.
					uv.x = vertex.x / mapWidth;
					uv.y = vertex.z / mapHeight;
					uvs.Add(uv);
					colors.Add(color);
				}
				for (int k = 0; k < triangleIndices.Length; k++)
				{
					triangles.Add(vertexOffset + triangleIndices[k]);
				}
				// Advancing by six keeps the next hexagon's triangle indices pointing at its own
				// vertices.
				vertexOffset += 6;
			}
		}
		Mesh mesh = new Mesh();
		mesh.Clear();
		// Vertices are assigned before triangles, because Unity rejects triangle indices beyond
		// the current vertex count.
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.colors = colors.ToArray();
		mesh.RecalculateNormals();
		return mesh;
	}
}
