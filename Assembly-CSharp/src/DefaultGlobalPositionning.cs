/*
 * Maps between hexagonal tile indexes, flat world coordinates and terrain heights for the default
 * world view technique. BindServices resolves the technique and world controller and registers the
 * instance as the positioning service, and the other members rely on what it stores. Tiles become
 * 3D points through their patch plus a local hex offset, with height from a mesh pick. World
 * points become tiles by wrapping them into the map and resolving the hexagon cell.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Simulation;
using Mivetro.Geometry;
using UnityEngine;
using Vector2 = Mivetro.Geometry.Vector2;
using Vector3 = UnityEngine.Vector3;

public class DefaultGlobalPositionning : WorldViewTechniqueAncillary, IService, IGlobalPositionningService
{
	private WorldController worldController;
	private DefaultWorldViewTechnique defaultWorldViewTechnique;

	/// <summary>
	/// Columns step by two apothems and rows by 1.5 radii, and odd rows shift right by one apothem.
	/// With radius R and apothem a ≈ 0.866R, row 1 column 0 gives x = 2a ≈ 1.73R and z = 2.5R.
	/// </summary>
	public static Vector3 GetAbsoluteWorldPosition2D(int row, int col)
	{
		var apothem = Hexagon.One.Radius * Mathf.Cos(Mathf.PI / 6.0f);

		var result = new Vector3();
		result.x = (float)col * apothem * 2.0f + apothem;
		result.z = (float)row * (Hexagon.One.Radius * 3f / 2f) + Hexagon.One.Radius;
		if (row % 2 != 0)
		{
			result.x += apothem;
		}
		return result;
	}

	public Rect WorldRectangle
	{
		get
		{
			return worldController.WorldRectangle;
		}
	}

	/// <summary>
	/// Needs Ignite to have set WorldViewTechnique from a technique container. Throws if it is
	/// missing or is not a DefaultWorldViewTechnique, and registers the service only after both
	/// checks pass.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		if (this.WorldViewTechnique == null)
		{
			throw new System.InvalidOperationException("Invalid null technique.");
		}
		this.defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
		if (this.defaultWorldViewTechnique == null)
		{
			throw new System.InvalidOperationException("Invalid technique type.");
		}
		this.worldController = this.WorldViewTechnique.WorldController;
		serviceContainer.AddService<IGlobalPositionningService>(this);
	}

	/// <summary>
	/// Unwraps x across the seam of a cyclic world so each waypoint lies within half the world
	/// width of the previous, already fixed one, and returns how many crossings were corrected.
	/// Expects at least one waypoint. With width 100, x values 95 then 3 differ by -92, so 100 is
	/// added and 3 becomes 103.
	/// </summary>
	public int FixCyclicInconsistencies(ref Vector3[] waypoints)
	{
		if (this.worldController.World.WorldParameters.IsCyclicWorld == false)
		{
			return 0;
		}

		float offsetX = 0;
		int numberOfFixedFrame = 0;

		var firstWaypoint = waypoints[0];

		for (int i = 1; i < waypoints.Length; i++)
		{
			var waypoint = waypoints[i];
			var currentOffsetDiff = waypoint.x + offsetX - firstWaypoint.x;
			if (currentOffsetDiff > this.worldController.WorldRectangle.width * 0.5f)
			{
				++numberOfFixedFrame;
				offsetX -= this.worldController.WorldRectangle.width;
			}
			else if (currentOffsetDiff < this.worldController.WorldRectangle.width * -0.5f)
			{
				++numberOfFixedFrame;
				offsetX += this.worldController.WorldRectangle.width;
			}
			waypoints[i].x += offsetX;
			firstWaypoint = waypoints[i];
		}
		return numberOfFixedFrame;
	}

	public Vector3 GetAbsoluteWorldPosition2D(WorldPosition worldPosition)
	{
		return GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
	}

	public WorldPosition FromRelativeToConstrainedWorldPosition(WorldPosition worldPosition)
	{
		return WorldPosition.GetValidPosition(worldPosition, this.worldController.World.WorldParameters);
	}

	/// <summary>
	/// Invalid positions map to the origin. The horizontal point is the patch position plus the hex
	/// offset counted from the patch's first row and column, while the height pick uses the
	/// absolute offset. When no vertex is found, the elevation map scaled by ElevationHeight gives
	/// the height.
	/// </summary>
	public Vector3 Get3DPosition(WorldPosition worldPosition)
	{
		if (!worldPosition.IsValid) {
			return Vector3.zero;
		}
		WorldPatch patch = GetWorldPatch(worldPosition);


		Vector3 absoluteWorldPosition = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);


		Vector3 proto_worldPoint = patch.transform.position;


		int currentPatchX = patch.ColumnIndex * WorldView.NumberOfHexagonsPerPatchAlongX;
		int currentPatchY = patch.RowIndex * WorldView.NumberOfHexagonsPerPatchAlongY;

		Vector3 itemIndexInPatch = GetAbsoluteWorldPosition2D(worldPosition.Row - currentPatchY, worldPosition.Column - currentPatchX);

		Vector3 posIn3d = proto_worldPoint + itemIndexInPatch;


		float height = 0.0f;


		bool hasVertex = this.defaultWorldViewTechnique.WorldData.VerticalPick(this.defaultWorldViewTechnique.WorldMeshes, new Vector2(absoluteWorldPosition.x, absoluteWorldPosition.z), ref height);

		if (!hasVertex)
		{
			height = WorldView.ElevationHeight * worldController.ElevationMap.GetValue(worldPosition.Row, worldPosition.Column);
		}

		posIn3d.y = height;

		return posIn3d;
	}

	/// <summary>
	/// Integer division turns tile indexes into patch indexes: tile row 35 with 16 hexagons per
	/// patch along Y lands in patch row 2. Invalid positions give null.
	/// </summary>
	public WorldPatch GetWorldPatch(WorldPosition tileIndexes)
	{
		if (!tileIndexes.IsValid) { return null; }

		int rowIndex = tileIndexes.Row / WorldView.NumberOfHexagonsPerPatchAlongY;
		int columnIndex = tileIndexes.Column / WorldView.NumberOfHexagonsPerPatchAlongX;

		return worldController.GetWorldPatch(rowIndex, columnIndex);
	}

	public WorldPosition GetWorldPosition(Vector3 position)
	{
		Transform transform = this.worldController.transform;
		Vector2 relativeWorldPosition = new Vector2(position.x - transform.position.x, position.z - transform.position.z);

		Vector2 worldSize = new Vector2((float)worldController.WorldMapWidth, (float)worldController.WorldMapHeight);

		Vector2 worldRectSize = new Vector2(this.worldController.WorldRectangle.width, this.worldController.WorldRectangle.height);


		// Dividing by the rectangle size and dropping the integer part wraps any point, even one
		// outside the rectangle, into the map before scaling to tile units.
		Vector2 fromGlobalToMap = relativeWorldPosition / worldRectSize;
		fromGlobalToMap = fromGlobalToMap - Vector2.Floor(fromGlobalToMap);
		Vector2 intermediate = fromGlobalToMap * worldSize;

		// Shifts the row and shears the column by half a row, then step tests on the fractional
		// parts add 0 or 1 per axis to the floored cell. Adding row/2 back and wrapping by map
		// width gives an offset column.
		float decalX = intermediate.Y - 2f / 3f;
		float decalY = intermediate.X - 0.5f - decalX * 0.5f;

		var intermediateResult = new Vector2(decalY, decalX);
		var floored = Vector2.Floor(intermediateResult);

		var modulo = intermediateResult - floored;
		var toCompare = modulo.Y >= modulo.X ? 1f : 0f;


		var difference = modulo + modulo.YX() * 0.5f;
		var test1 = Vector2.Step(new Vector2(0.5f), difference);
		var test2 = Vector2.Step(difference, new Vector2(1.0f));

		var dotted = System.Math.Max(0.0f, System.Math.Min(1.0f, Vector2.Dot(test1, test2)));

		var first = test1.X * test1.Y;

		var second = new Vector2(1.0f - toCompare, toCompare);

		var lerpResult = Vector2.Lerp(new Vector2(first), second, dotted);


		var result = floored + lerpResult;

		var newY = (int)System.Math.Floor(result.Y);
		var newX = ((int)System.Math.Floor(result.X) + newY / 2) % this.worldController.WorldMapWidth;
		var finalResult = FromRelativeToConstrainedWorldPosition(new WorldPosition(newY, newX));
		return finalResult;

	}

	public float GetAltitudeFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition)
	{
		var worldPos = new Mivetro.Geometry.Vector2(absoluteWorldPosition.x, absoluteWorldPosition.z);

		float height = 0.0f;

		// The pick's success flag is ignored, so a miss returns whatever height holds after the
		// call, starting from 0.
		this.defaultWorldViewTechnique.WorldData.VerticalPick(this.defaultWorldViewTechnique.WorldMeshes, worldPos, ref height);

		return height;
	}

	public float GetAltitudeWithRadiusFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition, float radius)
	{
		var worldPos = new Mivetro.Geometry.Vector2(absoluteWorldPosition.x, absoluteWorldPosition.z);

		float height = 0.0f;

		this.defaultWorldViewTechnique.WorldData.VerticalPickWithRadius(this.defaultWorldViewTechnique.WorldMeshes, worldPos, radius, ref height);

		return height;
	}


	public bool GetWorldInfoFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition, int pickMask, bool firstHit, ref float height, ref int outPickMask)
	{
		var worldPos = new Mivetro.Geometry.Vector2(absoluteWorldPosition.x, absoluteWorldPosition.z);

		bool exists = this.defaultWorldViewTechnique.WorldData.VerticalPick(this.defaultWorldViewTechnique.WorldMeshes, worldPos, pickMask, firstHit, ref height, ref outPickMask);
		return exists;
	}

	/// <summary>
	/// Returns 0 when the point maps to no valid tile, the patch has no terrain renderer, or the
	/// renderer reports no height. The renderer receives patch-local coordinates.
	/// </summary>
	public float GetYPosition(Vector3 position)
	{
		WorldPosition tileIndexes = GetWorldPosition(position);
		if (tileIndexes.IsValid)
		{
			WorldPatch patch = GetWorldPatch(tileIndexes);
			position -= patch.transform.position;
			AbstractTerrainPatchRenderer firstPatchRenderer;
			if (patch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out firstPatchRenderer))
			{
				float yPosition = 0f;
				bool result = firstPatchRenderer.GetYPosition(position, ref yPosition);
				if (result)
				{
					return yPosition;
				}
			}
		}
		return 0f;
	}
}
