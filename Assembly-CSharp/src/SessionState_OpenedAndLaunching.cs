/*
 * Shows the loading screen, waits for its transform modifiers to stop, launches the game, then
 * moves to SessionState_OpenedAndLaunched.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class SessionState_OpenedAndLaunching : SessionState
{
    #region Fields

    private Cyrotor.Coroutine coroutine;

    #endregion

    #region Constructors and Destructors

    public SessionState_OpenedAndLaunching(Session session) : base(session)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.coroutine = Cyrotor.Coroutine.StartCoroutine(this.Launch());
    }

    public override void Run()
    {
        base.Run();

        // Because of the coroutine's final yield, the state change is posted at the earliest on
        // the Run after the launch calls.
        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunched));
        }
    }

    #endregion

    #region Methods

    private IEnumerator Launch()
    {
        var guiService = Services.GetService<IGuiService>();
        if (guiService != null)
        {
            var loadingScreen = guiService.GetGuiPanel<LoadingScreen>();
            if (loadingScreen != null)
            {
                guiService.Show(typeof(LoadingScreen));
                var transform = loadingScreen.GetComponent<AgeTransform>();
                if (transform != null)
                {
                    // Launch waits while the panel's transform modifiers are running.
                    while (transform.ModifiersRunning)
                    {
                        yield return null;
                    }
                }
            }
        }

        // The host starts the server before every member, the host included, starts its client.
        if (this.Session.IsHosting)
        {
            ((IGameServerLauncher)this.Session).Launch();
        }

        ((IGameClientLauncher)this.Session).Launch();

        yield return null;
    }

    #endregion
}
