/// <summary>
/// A hexagonal frame placed on the world: an origin tile and a facing. In local coordinates, (0, d) lies d tiles from
/// the origin along the facing; rows are offset as the world's (odd rows shifted towards the east).
/// </summary>
public struct WorldTransform
{
	// Axial steps (column, row) of the six facings, East first, counterclockwise.
	private static readonly int[,] AxialDirections = new int[,] { { 1, 0 }, { 0, 1 }, { -1, 1 }, { -1, 0 }, { 0, -1 }, { 1, -1 } };

	public WorldTransform(WorldPosition origin, WorldOrientation orientation)
	{
		this = default(WorldTransform);
		this.Origin = origin;
		this.Orientation = orientation;
	}

	public WorldPosition Origin { get; private set; }

	public WorldOrientation Orientation { get; private set; }

	public WorldPosition LocalToWorld(WorldPosition localPosition)
	{
		int q;
		int r;
		WorldTransform.ToAxial(localPosition, out q, out r);
		WorldTransform.Rotate(ref q, ref r, this.Steps);
		int originQ;
		int originR;
		WorldTransform.ToAxial(this.Origin, out originQ, out originR);
		return WorldTransform.FromAxial(q + originQ, r + originR);
	}

	public WorldPosition WorldToLocal(WorldPosition worldPosition)
	{
		int q;
		int r;
		WorldTransform.ToAxial(worldPosition, out q, out r);
		int originQ;
		int originR;
		WorldTransform.ToAxial(this.Origin, out originQ, out originR);
		q -= originQ;
		r -= originR;
		WorldTransform.Rotate(ref q, ref r, 6 - this.Steps);
		return WorldTransform.FromAxial(q, r);
	}

	public WorldPosition LocalToOtherTransform(WorldPosition localPosition, WorldTransform otherTransform)
	{
		return otherTransform.WorldToLocal(this.LocalToWorld(localPosition));
	}

	private int Steps
	{
		get
		{
			return (this.Orientation == WorldOrientation.Undefined) ? 0 : (int)this.Orientation;
		}
	}

	private static void ToAxial(WorldPosition position, out int q, out int r)
	{
		r = position.Row;
		q = position.Column - (r - (r & 1)) / 2;
	}

	private static WorldPosition FromAxial(int q, int r)
	{
		return new WorldPosition(r, q + (r - (r & 1)) / 2);
	}

	// One step turns (q, r) a sixth of a turn counterclockwise: East to NorthEast and so on.
	private static void Rotate(ref int q, ref int r, int steps)
	{
		for (int step = 0; step < steps % 6; step++)
		{
			int turned = -r;
			r = q + r;
			q = turned;
		}
	}
}
