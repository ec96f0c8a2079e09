/*
 * Counts down in the lobby to the agreed launch time, then moves the session to
 * SessionState_OpenedAndLaunching. Single-player sessions skip straight to launching. In
 * multiplayer the countdown coroutine posts local chat messages as seconds pass, and the host
 * marks the lobby "_Launching" once the time has passed. That lobby data change is what moves the
 * listeners on. Any lobby chat update aborts back to SessionState_Opened.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using UnityEngine;

public class SessionState_OpenedAndCounting : SessionState
{
    #region Fields

    private Cyrotor.Coroutine countdownCoroutine;

    /// <summary>
    /// Parsed from the "_Ready" lobby data at Begin. Its LaunchTime is compared with the
    /// synchronized clock, not local time.
    /// </summary>
    private Session.LobbyReadyState lobbyReadyState;

    /// <summary>
    /// Makes the host write "_Launching" only once per Begin.
    /// </summary>
    private bool notify;

    private ITimeSynchronizationService timeSyncService;

    #endregion

    #region Constructors and Destructors

    public SessionState_OpenedAndCounting(Session session) : base(session)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.timeSyncService = Services.GetService<ITimeSynchronizationService>();

        this.lobbyReadyState = Session.LobbyReadyState.Parse(this.Session.GetLobbyData<string>("_Ready", null));
        this.notify = false;
        // Begin starts the coroutine, and Run steps it once per call until it finishes.
        this.countdownCoroutine = Cyrotor.Coroutine.StartCoroutine(this.Countdown());

        // All three handlers are detached in End, after the base End.
        this.Session.LobbyMemberDataChange += this.Session_LobbyMemberDataChange;
        this.Session.LobbyDataChange += this.Session_LobbyDataChange;
        this.Session.LobbyChatUpdate += this.Session_LobbyChatUpdate;
    }

    public override void End(bool abort)
    {
        base.End(abort);

        this.Session.LobbyMemberDataChange -= this.Session_LobbyMemberDataChange;
        this.Session.LobbyDataChange -= this.Session_LobbyDataChange;
        this.Session.LobbyChatUpdate -= this.Session_LobbyChatUpdate;
    }

    public override void Run()
    {
        switch (this.Session.SessionMode)
        {
            case SessionMode.SinglePlayer:
            {
                this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunching));
                break;
            }

            case SessionMode.Private:
            case SessionMode.Protected:
            case SessionMode.Public:
            case SessionMode.Host:
            case SessionMode.Client:
            case SessionMode.Reconnecting:
            {
                // Only the host writes the flag. Other members react through
                // Session_LobbyDataChange.
                if (this.Session.IsHosting && this.timeSyncService.Time > this.lobbyReadyState.LaunchTime && this.notify == false)
                {
                    this.Session.SetLobbyData("_Launching", true);
                    this.notify = true;
                }

                if (!this.countdownCoroutine.IsFinished) this.countdownCoroutine.Run();
                break;
            }
            // Any mode not listed above throws.
            default:
            {
                throw new ArgumentOutOfRangeException();
            }
        }
    }

    #endregion

    #region Methods

    private IEnumerator Countdown()
    {
        // Example: with launch 5.2 s away, remaining is 5.2 and lastDisplay is 5.
        double remainingSeconds = this.lobbyReadyState.LaunchTime - this.timeSyncService.Time;
        double lastDisplay = Mathf.RoundToInt((float)remainingSeconds);
        
        while (remainingSeconds > 0d)
        {
            remainingSeconds = this.lobbyReadyState.LaunchTime - this.timeSyncService.Time;
            // A message is shown once remaining time falls to lastDisplay. For example, at 4.9 it
            // shows "5" and lastDisplay becomes RoundToInt(3.9) = 4, so the next message comes at
            // 4 seconds left.
            if (lastDisplay >= remainingSeconds)
            {
                var localizationService = Services.GetService<ILocalizationService>();
                this.Session.SendLocalChatMessage(string.Format("s:/{0}", localizationService.Localize("%LobbyCountdownUpdate")
                                                                                             .ToString()
                                                                                             .Replace("$Seconds", Mathf.RoundToInt((float)remainingSeconds).ToString())));
                lastDisplay = Mathf.RoundToInt((float)remainingSeconds - 1);
            }

            yield return null;
        }
    }

    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
        if (e.Key == "_Launching")
        {
            // Only a true "_Launching" value moves on. False values and other keys are ignored.
            if (Convert.ToBoolean(e.Data))
            {
                this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunching));
            }
        }
    }

    private void Session_LobbyMemberDataChange(object sender, LobbyMemberDataChangeEventArgs e)
    {
    }

    /// <summary>
    /// Called when the lobby chat of the session is updated.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Event args for this event.</param>
    private void Session_LobbyChatUpdate(object sender, LobbyChatUpdateEventArgs e)
    {
        // Any chat update cancels the countdown, marks the local player unready and returns the
        // session to SessionState_Opened.
        var localizationService = Services.GetService<ILocalizationService>();
        this.Session.SendLocalChatMessage(string.Format("s:/{0}", localizationService.Localize("%LobbyCountdownAborted")));
        this.Session.LocalPlayerReady = false;
        this.Session.PostStateChange(typeof(SessionState_Opened));
    }
    #endregion
}
