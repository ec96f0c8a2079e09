/// <summary>
/// A message whose numeric ID is a GameServerMessageID cast to short.
/// </summary>
public class GameServerMessage : Cyrotor.Unity.Messaging.Message
{
    public GameServerMessage(GameServerMessageID id) : base((short)id)
    {
    }
}
