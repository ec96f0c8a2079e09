using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// Holds the current session: opens one (a lobby of the given kind), joins a network lobby, closes it.
    /// </summary>
    public interface ISessionService : IService
    {
        Session Session { get; }

        void OpenSession(SessionMode sessionMode);

        void JoinSession(SteamID steamIDLobby);

        void CloseSession();
    }
}
