/*
 * Starts the Steam API when the manager binds its services, re-raises the game server's three
 * Steam connection events to its own listeners, and runs Steam callbacks from Update once a frame.
 * BindServices lets the base class bind first, then calls SteamAPI.Init; if that fails it records
 * an error and registers nothing. Otherwise it attaches the SteamGameServer handlers before adding
 * the two services. Releasing detaches those handlers, then shuts down the game server, then the
 * Steam API, and calls the base last.
 */
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// Starts the process's Steam user, runs its callbacks each frame, and gives the matchmaking and game server
    /// services.
    /// </summary>
    public class SteamManager : Manager, ISteamMatchMakingService, ISteamServerService
    {
        public event EventHandler<SteamServersConnectedEventArgs> ServerSteamServersConnected;

        public event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

        public event EventHandler<SteamServersDisconnectedEventArgs> ServerSteamServersDisconnected;

        public SteamMatchMaking SteamMatchMaking
        {
            get
            {
                return SteamAPI.SteamMatchMaking;
            }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            // When Init fails, the coroutine ends here: no handler is attached and neither service
            // is added, and the failure is kept as the manager's last error.
            if (!SteamAPI.Init())
            {
                this.SetLastError(ManagerError.Exception, "Steam could not start.");
                yield break;
            }

            SteamGameServer.SteamServersConnected += this.SteamGameServer_SteamServersConnected;
            SteamGameServer.SteamServerConnectFailure += this.SteamGameServer_SteamServerConnectFailure;
            SteamGameServer.SteamServersDisconnected += this.SteamGameServer_SteamServersDisconnected;
            Services.AddService<ISteamMatchMakingService>(this);
            Services.AddService<ISteamServerService>(this);
        }

        protected virtual void Update()
        {
            // Runs Steam's pending callbacks once per frame; Steam delivers its queued
            // notifications through this call.
            SteamAPI.RunCallbacks();
        }

        protected override void Releasing()
        {
            SteamGameServer.SteamServersConnected -= this.SteamGameServer_SteamServersConnected;
            SteamGameServer.SteamServerConnectFailure -= this.SteamGameServer_SteamServerConnectFailure;
            SteamGameServer.SteamServersDisconnected -= this.SteamGameServer_SteamServersDisconnected;
            // The handlers are detached before anything shuts down, and the game server is shut
            // down before the Steam API.
            SteamGameServer.Shutdown();
            SteamAPI.Shutdown();
            base.Releasing();
        }

        /// <summary>
        /// Each relay drops Steam's sender and arguments and raises this manager's event with
        /// itself as sender and new empty arguments; the null check skips raising when nobody
        /// listens.
        /// </summary>
        private void SteamGameServer_SteamServersConnected(object sender, EventArgs e)
        {
            if (this.ServerSteamServersConnected != null)
            {
                this.ServerSteamServersConnected(this, new SteamServersConnectedEventArgs());
            }
        }

        private void SteamGameServer_SteamServerConnectFailure(object sender, EventArgs e)
        {
            if (this.ServerSteamServerConnectFailure != null)
            {
                this.ServerSteamServerConnectFailure(this, new SteamServerConnectFailureEventArgs());
            }
        }

        private void SteamGameServer_SteamServersDisconnected(object sender, EventArgs e)
        {
            if (this.ServerSteamServersDisconnected != null)
            {
                this.ServerSteamServersDisconnected(this, new SteamServersDisconnectedEventArgs());
            }
        }
    }
}
