using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Math;
using Cyrotor.Utilities.Maps;
using UnityEngine;

/// <summary>
/// Holds the game's world for the world view and cuts it into columns of patches of
/// WorldView.NumberOfHexagonsPerPatchAlongX x NumberOfHexagonsPerPatchAlongY hexes: column c holds the
/// hexes of columns 10c to 10c+9, its patch r the rows 10r to 10r+9 (the last ones hold what is left).
/// A hex (row, column) has its centre at x = 2a column + a (+ a on odd rows), z = 1.5R row + R (R the
/// hex radius, a its apothem), so the world rectangle is 2a columns wide and 1.5R rows deep.
/// </summary>
public class WorldController : Cyrotor.Unity.Framework.Behaviour
{
	public World World { get; private set; }

	public WorldAtlas WorldAtlas
	{
		get
		{
			return (this.World != null) ? this.World.Atlas : null;
		}
	}

	public WorldColumn[] WorldColumns { get; private set; }

	public int WorldMapWidth { get; private set; }

	public int WorldMapHeight { get; private set; }

	public Rect WorldRectangle { get; private set; }

	/// <summary>
	/// The size of a whole patch on the ground: x along the world's X, y along its Z.
	/// </summary>
	public UnityEngine.Vector2 WorldPatchSize { get; private set; }

	public GridMap<sbyte> ElevationMap { get; private set; }

	public GridMap<short> RegionMap { get; private set; }

	public int MinElevation { get; private set; }

	public int MaxElevation { get; private set; }

	public IEnumerator LoadGame(Game game)
	{
		if (game == null || game.World == null)
		{
			throw new ArgumentException("The world controller needs a game with a world.", "game");
		}

		this.World = game.World;
		this.WorldMapWidth = this.World.WorldParameters.Columns;
		this.WorldMapHeight = this.World.WorldParameters.Rows;
		this.ElevationMap = this.World.Atlas.GetMap(WorldAtlas.Maps.Relief) as GridMap<sbyte>;
		this.RegionMap = this.World.Atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
		this.MinElevation = 0;
		this.MaxElevation = 0;
		if (this.ElevationMap != null && this.ElevationMap.Data.Length > 0)
		{
			this.MinElevation = sbyte.MaxValue;
			this.MaxElevation = sbyte.MinValue;
			foreach (sbyte elevation in this.ElevationMap.Data)
			{
				this.MinElevation = Math.Min(this.MinElevation, elevation);
				this.MaxElevation = Math.Max(this.MaxElevation, elevation);
			}
		}

		float apothem = Hexagon.One.Radius * Mathf.Cos(Mathf.PI / 6f);
		float rowStep = Hexagon.One.Radius * 1.5f;
		this.WorldRectangle = new Rect(0f, 0f, this.WorldMapWidth * apothem * 2f, this.WorldMapHeight * rowStep);
		this.WorldPatchSize = new UnityEngine.Vector2(WorldView.NumberOfHexagonsPerPatchAlongX * apothem * 2f, WorldView.NumberOfHexagonsPerPatchAlongY * rowStep);
		yield break;
	}

	public void UnloadGame(IGame game)
	{
		this.DestroyPatches();
		this.World = null;
		this.ElevationMap = null;
		this.RegionMap = null;
		this.WorldMapWidth = 0;
		this.WorldMapHeight = 0;
	}

	/// <summary>
	/// Makes the columns and their patches (children of this object), each placed at its corner of the
	/// world and given a box as high as the highest elevation, which culling tests against the camera.
	/// </summary>
	public IEnumerator CreatePatches()
	{
		if (this.World == null)
		{
			throw new InvalidOperationException("The world controller has no world loaded.");
		}

		this.DestroyPatches();
		int columnCount = (this.WorldMapWidth + WorldView.NumberOfHexagonsPerPatchAlongX - 1) / WorldView.NumberOfHexagonsPerPatchAlongX;
		int rowCount = (this.WorldMapHeight + WorldView.NumberOfHexagonsPerPatchAlongY - 1) / WorldView.NumberOfHexagonsPerPatchAlongY;
		float height = (Math.Max(this.MaxElevation, 0) + 1) * WorldView.ElevationHeight;
		UnityEngine.Vector3 patchSize = new UnityEngine.Vector3(this.WorldPatchSize.x, height, this.WorldPatchSize.y);
		this.WorldColumns = new WorldColumn[columnCount];
		for (int column = 0; column < columnCount; column++)
		{
			GameObject columnObject = new GameObject("WorldColumn" + column);
			columnObject.transform.parent = base.transform;
			columnObject.transform.localPosition = new UnityEngine.Vector3(column * patchSize.x, 0f, 0f);
			WorldController.AddBox(columnObject, new UnityEngine.Vector3(patchSize.x, height, rowCount * patchSize.z));
			WorldColumn worldColumn = columnObject.AddComponent<WorldColumn>();
			worldColumn.Index = column;
			this.WorldColumns[column] = worldColumn;
			worldColumn.WorldPatches = new WorldPatch[rowCount];
			for (int row = 0; row < rowCount; row++)
			{
				GameObject patchObject = new GameObject("WorldPatch" + row + "_" + column);
				patchObject.transform.parent = columnObject.transform;
				patchObject.transform.localPosition = new UnityEngine.Vector3(0f, 0f, row * patchSize.z);
				WorldController.AddBox(patchObject, patchSize);
				WorldPatch worldPatch = patchObject.AddComponent<WorldPatch>();
				worldPatch.Initialize(row, column, patchSize);
				worldColumn.WorldPatches[row] = worldPatch;
			}
		}

		yield break;
	}

	public void DestroyPatches()
	{
		if (this.WorldColumns == null)
		{
			return;
		}

		for (int column = 0; column < this.WorldColumns.Length; column++)
		{
			GameObject columnObject = this.WorldColumns[column].gameObject;
			this.WorldColumns[column].Unload();
			UnityEngine.Object.Destroy(columnObject);
		}

		this.WorldColumns = null;
	}

	/// <summary>
	/// The patch of the patch row and column, or null out of the world.
	/// </summary>
	public WorldPatch GetWorldPatch(int row, int column)
	{
		if (this.WorldColumns == null || column < 0 || column >= this.WorldColumns.Length)
		{
			return null;
		}

		WorldPatch[] worldPatches = this.WorldColumns[column].WorldPatches;
		if (worldPatches == null || row < 0 || row >= worldPatches.Length)
		{
			return null;
		}

		return worldPatches[row];
	}

	/// <summary>
	/// A collider whose shape is a box from the object's corner (no art ships: the mesh holds the two
	/// corners, which is all the collider's bounds read).
	/// </summary>
	private static void AddBox(GameObject gameObject, UnityEngine.Vector3 size)
	{
		Mesh mesh = new Mesh();
		mesh.vertices = new UnityEngine.Vector3[] { UnityEngine.Vector3.zero, size };
		mesh.RecalculateBounds();
		gameObject.AddComponent<MeshFilter>().mesh = mesh;
		gameObject.AddComponent<Collider>();
	}
}
