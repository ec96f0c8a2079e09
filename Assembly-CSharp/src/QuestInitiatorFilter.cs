/// <summary>
/// Selects a set of empires, ranging from all empires down to only enemies.
/// </summary>
public enum QuestInitiatorFilter
{
	AllEmpires,
	Allies,
	Empire,
	Enemies,
	OtherEmpires
}
