/// <summary>
/// Holds a score value with its rank, both settable after construction.
/// </summary>
public class GameScore
{
	public GameScore(float value, int rank)
	{
		this.Rank = rank;
		this.Value = value;
	}

	public int Rank { get; set; }

	public float Value { get; set; }
}
