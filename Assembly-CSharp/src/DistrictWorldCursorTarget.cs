/*
 * World cursor target for a city district. Its tooltip uses the district's type as content and the
 * district as context. Selecting it switches to the district cursor, and ValidateSelection refuses
 * districts of other empires. The component is the WorldDistrict found by the generic base in
 * Start.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;

public class DistrictWorldCursorTarget : EntityWorldCursorTarget<WorldDistrict>
{
    public override StaticString TooltipClass
    {
        get { return (StaticString)"District"; }
    }

    public override string TooltipContent
    {
        // Before the entity is found, or after destruction, this gives empty content and a null
        // context.
        get { return (this.WorldDistrict != null) ? this.WorldDistrict.District.Type.ToString() : string.Empty; }
    }

    public override object TooltipContext
    {
        get { return (this.WorldDistrict != null) ? this.WorldDistrict.District : null; }
    }

    public WorldDistrict WorldDistrict
    {
        get { return this.WorldEntity; }
    }

    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
    }

    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        // The base runs first, then the cursor changes.
        base.OnSelectionChanged(previouslySelected, selected);

        // change the cursor if need be
        if (selected)
        {
            // change the cursor to district cursor
            ICursorService cursorService = Services.GetService<ICursorService>();
            if (cursorService != null)
            {
                // The cursor receives this target, the world district and the district's city, in
                // that order.
                cursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[] { this, this.WorldDistrict, this.WorldDistrict.District.City });
            }
        }
    }

    public override bool ValidateSelection()
    {
        IGameService gameService = Services.GetService<IGameService>();
        // With no game service the selection is accepted.
        if (gameService != null)
        {
            IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            // Ownership is compared by empire index against the active player's empire.
            if (playerControllerRepositoryService.ActivePlayerController.Empire.Index != this.WorldDistrict.District.Empire.Index)
            {
                return false;
            }
        }
        return true;
    }
}
