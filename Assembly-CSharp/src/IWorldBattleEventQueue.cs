/// <summary>
/// Generic queue that accepts battle events over a compliant payload type T.
/// </summary>
public interface IWorldBattleEventQueue<T> where T : IWorldBattleEventCompliant
{
	void Enqueue(WorldBattleEvent<T> worldBattleEvent);
}
