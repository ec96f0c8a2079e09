/*
 * Extends the framework cursor manager so that cursor state is reset whenever a game is set or
 * released. BindServices binds the base services and then the game service, and only then
 * subscribes to its GameChange event. Releasing unsubscribes before calling the base.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public class CursorManager : global::Cyrotor.Unity.View.CursorManager
{
    public IGameService GameService
    {
        get;
        private set;
    }

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        yield return base.BindService<IGameService>(delegate(IGameService service)
        {
            GameService = service;
        });
        // Relies on the bind callback having already stored the service.
        GameService.GameChange += this.GameService_GameChange;
    }

    protected override void Releasing()
    {
        if (GameService != null)
        {
            GameService.GameChange -= this.GameService_GameChange;
            // Cleared so that a second Releasing does not unsubscribe again.
            GameService = null;
        }
        base.Releasing();
    }

    private void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        // Only Set and Releasing reset the cursor; every other action is ignored.
        switch (e.Action)
        {
            case GameChangeAction.Set:
            case GameChangeAction.Releasing:
                {
                    // Resets the cursor, clears the selection and then empties the highlight,
                    // hover and selection lists.
                    this.ChangeCursor();
                    this.Select((global::Cyrotor.Unity.View.CursorTarget)null);
                    this.HighlightedCursorTargets.Clear();
                    this.HoveredCursorTargets.Clear();
                    this.SelectedCursorTargets.Clear();
                    break;
                }
        }
    }
}
