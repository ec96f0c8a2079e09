/*
 * Marks the local member ready and waits for the host to declare the whole lobby ready, then moves
 * to SessionState_OpenedAndCounting. Becoming unready returns to SessionState_Opened. The host
 * re-checks every member's "Ready" flag on each member-data change and writes a "_Ready" lobby
 * value with a launch time. Members move on when that value parses as ready. Single-player moves
 * on at once.
 */
using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;

public class SessionState_OpenedAndReady : SessionState
{
    #region Fields

    private ITimeSynchronizationService timeSyncService;

    #endregion

    #region Constructors and Destructors

    public SessionState_OpenedAndReady(Session session) : base(session)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.timeSyncService = Services.GetService<ITimeSynchronizationService>();

        this.Session.LobbyMemberDataChange += this.Session_LobbyMemberDataChange;
        this.Session.LobbyDataChange += this.Session_LobbyDataChange;

        // Announces this member's readiness. The host's member-data handler re-checks everyone
        // when it sees the change.
        this.Session.SetLobbyMemberData("Ready", true);
    }

    public override void End(bool abort)
    {
        base.End(abort);

        this.Session.LobbyMemberDataChange -= this.Session_LobbyMemberDataChange;
        this.Session.LobbyDataChange -= this.Session_LobbyDataChange;
    }

    public override void Run()
    {
        switch (this.Session.SessionMode)
        {
            case SessionMode.SinglePlayer:
            {
                this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting));
                break;
            }

            case SessionMode.Private:
            case SessionMode.Protected:
            case SessionMode.Public:
            case SessionMode.Host:
            case SessionMode.Client:
            case SessionMode.Reconnecting:
            {
                // Clearing LocalPlayerReady, as the counting state does on abort, sends the member
                // back to SessionState_Opened.
                if (this.Session.LocalPlayerReady == false)
                {
                    this.Session.PostStateChange(typeof(SessionState_Opened));
                }
                break;
            }
            default:
            {
                throw new ArgumentOutOfRangeException();
            }
        }
    }

    #endregion

    #region Methods

    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
        if (e.Key == "_Ready")
        {
            string value = e.Data as String;
            // Empty or non-string data is ignored.
            if (!String.IsNullOrEmpty(value))
            {
                Session.LobbyReadyState readyState = Session.LobbyReadyState.Parse(value);
                if (readyState.IsReady)
                {
                    this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting));
                }
            }
        }
    }

    private void Session_LobbyMemberDataChange(object sender, LobbyMemberDataChangeEventArgs e)
    {
        if (this.Session.IsHosting)
        {
            // Members without "Ready" data count as false. If no members are returned, All gives
            // true.
            var readyDatas = this.Session.GetLobbyMemberDataOfEveryone<bool>("Ready", false);
            var result = readyDatas.All(b => b);
            if (result)
            {
                // The launch time is five seconds ahead on the synchronized clock. For example,
                // time 100 gives 105, which SessionState_OpenedAndCounting counts down to.
                this.Session.SetLobbyData("_Ready", new Session.LobbyReadyState(true, this.timeSyncService.Time + 5));
            }
        }
    }

    #endregion
}
