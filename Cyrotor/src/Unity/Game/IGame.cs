using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// A running game: the container of the services that its ancillaries give.
    /// </summary>
    public interface IGame
    {
        IServiceContainer Services { get; }
    }
}
