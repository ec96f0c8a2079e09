/*
 * Keeps at most one current session: OpenSession and JoinSession each close the current one,
 * create a new instance of SessionClass (or of Session when none is set), and then open or join
 * it. Update passes each frame on to the current session, and releasing the manager closes it.
 */
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Steam;

namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// Gives the session service: makes sessions of the SessionClass that the game sets, and updates the current
    /// one each frame.
    /// </summary>
    public class SessionManager : Manager, ISessionService
    {
        public Session Session { get; private set; }

        protected Type SessionClass { get; set; }

        public override IEnumerator BindServices()
        {
            // Binds the matchmaking and time synchronization services before offering this manager
            // as ISessionService.
            yield return base.BindServices();
            yield return base.BindService<ISteamMatchMakingService>(service => { });
            yield return base.BindService<ITimeSynchronizationService>(service => { });
            Services.AddService<ISessionService>(this);
        }

        public void OpenSession(SessionMode sessionMode)
        {
            this.CreateSession().Open(sessionMode);
        }

        public void JoinSession(SteamID steamIDLobby)
        {
            this.CreateSession().Join(steamIDLobby);
        }

        public void CloseSession()
        {
            if (this.Session != null)
            {
                Session session = this.Session;
                // Clearing the field before Dispose means code run by Dispose sees no current
                // session, and a nested CloseSession does nothing.
                this.Session = null;
                session.Dispose();
            }
        }

        protected virtual void Update()
        {
            if (this.Session != null)
            {
                this.Session.Update();
            }
        }

        protected override void Releasing()
        {
            this.CloseSession();
            base.Releasing();
        }

        private Session CreateSession()
        {
            this.CloseSession();
            // SessionClass needs a parameterless constructor.
            this.Session = (Session)Activator.CreateInstance(this.SessionClass ?? typeof(Session));
            return this.Session;
        }
    }
}
