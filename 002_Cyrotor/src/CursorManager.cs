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
        // Subscribed after the service is bound; Releasing unsubscribes only when the service was
        // set.
        GameService.GameChange += this.GameService_GameChange;
        WorldCursor.HighlightedWorldPositionChange += this.WorldCursor_HighlightedWorldPositionChange;
    }

    protected override void Releasing()
    {
        if (GameService != null)
        {
            GameService.GameChange -= this.GameService_GameChange;
            GameService = null;
        }
        WorldCursor.HighlightedWorldPositionChange -= this.WorldCursor_HighlightedWorldPositionChange;
        base.Releasing();
    }

    private void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        switch (e.Action)
        {
            // On both game creation and release the cursor is reset and every hover, highlight and
            // selection list is cleared, so no target from another game stays referenced.
            case GameChangeAction.Set:
            case GameChangeAction.Releasing:
                {
                    this.ChangeCursor();
                    this.Select((global::Cyrotor.Unity.View.CursorTarget)null);
                    this.HighlightedCursorTargets.Clear();
                    this.HoveredCursorTargets.Clear();
                    this.SelectedCursorTargets.Clear();
                    break;
                }
        }
    }

    /// <summary>
    /// No physics on the engine stand-in: the targets under the mouse are the shown world targets that stand on the
    /// tile the world cursor's pick highlights, where the engine's ray would meet their colliders.
    /// </summary>
    private void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
    {
        WorldView worldView = Services.GetService<Cyrotor.Unity.View.IViewService>().FindByType(typeof(WorldView)) as WorldView;
        if (worldView != null)
        {
            this.Hover(Array.FindAll(worldView.GetComponentsInChildren<global::Cyrotor.Unity.View.CursorTarget>(false), target => target is IWorldPositionable && ((IWorldPositionable)target).WorldPosition == e.WorldPosition));
        }
    }
}
