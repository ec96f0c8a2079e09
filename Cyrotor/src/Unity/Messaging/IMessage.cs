namespace Cyrotor.Unity.Messaging
{
    /// <summary>
    /// A message exchanged between the game server and its clients, known by its identifier.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Gets the identifier of the message type.
        /// </summary>
        short ID { get; }
    }
}
