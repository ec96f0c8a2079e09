/*
 * Cursor target for points of interest. It highlights quest locations, resource deposits and
 * villages even when they are not visible, and it sets its tooltip class in Awake. On selection it
 * looks up the district under its world position. If the active player's empire owns that
 * district, it switches to the district cursor with this target, the district and its city. Unlike
 * the district target, it calls the base selection handler after the cursor change.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;

public class PointOfInterestCursorTarget : EntityWorldCursorTarget<WorldPointOfInterest>
{
    public override bool HighlightRequiresVisibility
    {
        get
        {
            if (this.WorldPointOfInterest != null)
            {
                // The type is matched by its string form, so these three names must match the type
                // names exactly.
                switch (this.WorldPointOfInterest.PointOfInterest.Type.ToString())
                {
                    case "QuestLocation":
                    case "ResourceDeposit":
                    case "Village":
                        {
                            // These three types return false; every other type, or a missing
                            // entity, falls back to the base value of true.
                            return false;
                        }
                }
            }
            return base.HighlightRequiresVisibility;
        }
    }

    public WorldPointOfInterest WorldPointOfInterest
    {
        get { return this.WorldEntity; }
    }

    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
    }

    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        if (selected)
        {
            IGameService gameService = Services.GetService<IGameService>();
            // Any missing service, game or district skips the cursor change but still reaches the
            // base call.
            if (gameService != null && gameService.Game != null)
            {
                // service dependency
                IWorldPositionningService worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();

                if (worldPositionService != null)
                {
                    // get the district at this point of interest position
                    District district = worldPositionService.GetDistrict(this.WorldPosition);

                    // did we find the district and is it mine?
                    if (district != null)
                    {
                        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        // Ownership is compared by empire index, as in the district target.
                        if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController.Empire.Index == district.Empire.Index)
                        {
                            // change the cursor to district worldcursor
                            ICursorService cursorService = Services.GetService<ICursorService>();
                            if (cursorService != null)
                            {
                                cursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[] { this, district, district.City });
                            }
                        }
                    }
                }
            }
        }
        base.OnSelectionChanged(previouslySelected, selected);
    }

    protected override void Awake()
    {
        base.Awake();
        // Set after base Awake, so it overrides the empty default from the base class.
        EditableTooltipClass = "PointOfInterest";
    }
}
