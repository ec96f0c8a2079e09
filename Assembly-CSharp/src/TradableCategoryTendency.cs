/// <summary>
/// Holds a tendency Value with Flags bits 1 and 2, and converts implicitly to float.
/// </summary>
public class TradableCategoryTendency
{
	public const int HasBeenUpdatedThisTurn = 1;

	public const int HasChangedThisTurn = 2;

	public int Flags;

	public float Value;

	public static implicit operator float(TradableCategoryTendency tendency)
	{
		return tendency.Value;
	}
}
