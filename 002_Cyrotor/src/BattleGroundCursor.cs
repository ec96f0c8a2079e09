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

	private WorldOrientation battleZoneOrientation;

	private DeploymentArea attackerDeploymentArea;

	private DeploymentArea defenderDeploymentArea;

	private BattleArea battleArea;

	private World world;

	private IGlobalPositionningService positionningService;

	private WorldPosition center = WorldPosition.Invalid;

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
			// One step per right click; six clicks return it to where it started.
			this.battleZoneOrientation = WorldOrientationExtension.Rotate(this.battleZoneOrientation, 1);
		}
		// Runs on every click, so a click with any other button still redraws at the current
		// centre and orientation.
		this.RegenerateBattleZone();
	}
	private void RegenerateBattleZone()
	{
		// World and positioning service are looked up lazily on first use and then cached.
		if (this.world == null)
		{
			IGameService service = Services.GetService<IGameService>();
			Game game = service.Game as Game;
			this.world = game.World;
		}
		if (this.positionningService == null)
		{
			IViewService service2 = Services.GetService<IViewService>();
			WorldView worldView = service2.CurrentView as WorldView;
			if (worldView != null && worldView.CurrentWorldViewTechnique != null)
			{
				this.positionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
			}
		}
		// Nothing is built until a left click has set a valid centre.
		if (!this.center.IsValid)
		{
			return;
		}
		this.battleArea = new BattleArea(this.center, this.battleZoneOrientation, 4, 4, this.world.WorldParameters);
		this.attackerDeploymentArea = new DeploymentArea(this.center, this.battleZoneOrientation, this.world.WorldParameters);
		this.attackerDeploymentArea.Initialize(3, 3);
		// The defender faces the opposite way, three steps round, and is placed on the tile next
		// to the centre in the attacker's direction, so the two zones face each other.
		WorldOrientation orientation = WorldOrientationExtension.Rotate(this.battleZoneOrientation, 3);
		WorldPosition neighbourTile = WorldPosition.GetNeighbourTile(this.center, this.battleZoneOrientation, 1);
		this.defenderDeploymentArea = new DeploymentArea(neighbourTile, orientation, this.world.WorldParameters);
		this.defenderDeploymentArea.Initialize(3, 3);


		// Old overlays are destroyed before new ones are made, so only one set is shown at any
		// time.
		BattleGroundCursor.DestroyOverlayAssets(this.battleZoneGameObject);
		BattleGroundCursor.DestroyOverlayAssets(this.battleGround1GameObject);
		BattleGroundCursor.DestroyOverlayAssets(this.battleGround2GameObject);
		UnityEngine.Object.DestroyImmediate(this.battleZoneGameObject);
		UnityEngine.Object.DestroyImmediate(this.battleGround1GameObject);
		UnityEngine.Object.DestroyImmediate(this.battleGround2GameObject);
		this.GenerateGeometry();
	}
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
	private void GenerateGeometry()
	{
		WorldPatch worldPatch = this.positionningService.GetWorldPatch(this.center);
		this.battleZoneGameObject = new GameObject("BattleGround");
		MeshRenderer meshRenderer = this.battleZoneGameObject.AddComponent<MeshRenderer>();
		meshRenderer.material = new Material(Shader.Find("Transparent/Diffuse"));
		meshRenderer.material.color = new Color(0f, 1f, 0f, 0.2f);
		MeshFilter meshFilter = this.battleZoneGameObject.AddComponent<MeshFilter>();
		meshFilter.mesh = this.GenerateMesh(worldPatch, this.battleArea);
		this.battleZoneGameObject.transform.parent = worldPatch.transform;
		// The small heights lift the overlays above the terrain and draw the deployment zones
		// above the battle area, avoiding z-fighting.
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
	/// Builds a flat hexagon for each tile of the area, local to the given patch; returns null when
	/// there is no patch.
	/// </summary>
	private Mesh GenerateMesh(WorldPatch patchParent, IWorldArea worldArea)
	{
		if (patchParent == null)
		{
			return null;
		}
		WorldPosition[] worldPositions = worldArea.GetWorldPositions(this.world.WorldParameters);
		UnityEngine.Vector2[] array = new UnityEngine.Vector2[6];
		for (int i = 0; i < 6; i++)
		{
			// Corners start at 30 degrees (0.5236 rad) and step 60 degrees, giving pointy-topped
			// hexagons.
			array[i].x = Cyrotor.Unity.Math.Hexagon.One.Radius * Mathf.Cos(0.523598766f + (float)i * 3.14159274f / 3f);
			array[i].y = Cyrotor.Unity.Math.Hexagon.One.Radius * Mathf.Sin(0.523598766f + (float)i * 3.14159274f / 3f);
		}
		// Faces de l'hexagone
		int[] array2 = new int[]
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
		// Half the hexagon width: radius times cos 30, about 0.866 times the radius.
		float num = Cyrotor.Unity.Math.Hexagon.One.Radius * Mathf.Cos(0.523598766f);
		int num2 = 0;
		Collections.List<Vector3> list = new Collections.List<Vector3>(6 * worldPositions.Length);
		Collections.List<int> list2 = new Collections.List<int>(array2.Length * worldPositions.Length);
		Collections.List<Vector2> list3 = new Collections.List<Vector2>(6 * worldPositions.Length);
		Collections.List<Color> list4 = new Collections.List<Color>(6 * worldPositions.Length);
		// num3 and num4 are the full map width and height, used to scale each vertex into 0..1 UVs
		// across the map.
		float num3 = Cyrotor.Unity.Math.Hexagon.One.Width * (float)this.world.WorldParameters.Columns + Cyrotor.Unity.Math.Hexagon.One.Width / 2f;
		float num4 = Cyrotor.Unity.Math.Hexagon.One.Side * (float)this.world.WorldParameters.Rows + Cyrotor.Unity.Math.Hexagon.One.Radius / 2f;
		Vector2 one = Vector2.zero;
		Cyrotor.Utilities.Maps.GridMap<sbyte> gridMap = this.world.Atlas.GetMap(WorldAtlas.Maps.Height) as Cyrotor.Utilities.Maps.GridMap<sbyte>;
		for (int i = 0; i < worldPositions.Length; i++)
		{
			WorldPosition worldPosition = worldPositions[i];
			// Positions outside the area are skipped without using up any vertex slots.
			if (worldArea.Contains(worldPosition, this.world.WorldParameters))
			{
				float[] array4 = new float[]
				{
					(float)(worldPosition.Column - patchParent.ColumnIndex * WorldView.NumberOfHexagonsPerPatchAlongX) * num * 2f + num,
					(float)(worldPosition.Row - patchParent.RowIndex * WorldView.NumberOfHexagonsPerPatchAlongY) * 1.5f * Cyrotor.Unity.Math.Hexagon.One.Radius + Cyrotor.Unity.Math.Hexagon.One.Radius
				};
				// Odd rows are shifted half a hexagon along X, following the offset layout of the
				// grid.
				if (worldPosition.Row % 2 != 0)
				{
					array4[0] += num;
				}
				Vector3 elevatedPosition;
				elevatedPosition.x = array4[0];
				// Height is the tile's elevation map value scaled by the view's elevation step, so
				// the overlay follows the terrain.
				elevatedPosition.y = (float)gridMap.GetValue((int)worldPosition.Row,(int)worldPosition.Column) * WorldView.ElevationHeight;
				elevatedPosition.z = array4[1];
				Color color = Color.white;
				for (int j = 0; j < 6; j++)
				{
					Vector3  v;
					v.x = elevatedPosition.x + array[j].x;
					v.y = elevatedPosition.y;
					v.z = elevatedPosition.z + array[j].y;
					list.Add(v);
					one.x = v.x / num3;
					one.y = v.z / num4;
					list3.Add(one);
					list4.Add(color);
				}
				for (int k = 0; k < array2.Length; k++)
				{
					// Indices are offset by the six vertices already added for each earlier
					// hexagon.
					list2.Add(num2 + array2[k]);
				}
				num2 += 6;
			}
		}
		Mesh mesh = new Mesh();
		mesh.Clear();
		mesh.vertices = list.ToArray();
		mesh.triangles = list2.ToArray();
		mesh.uv = list3.ToArray();
		mesh.colors = list4.ToArray();
		mesh.RecalculateNormals();
		return mesh;
	}
}
