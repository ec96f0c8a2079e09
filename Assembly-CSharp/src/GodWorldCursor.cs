using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The world cursor of the developers' god mode (G toggles it in builds of Casual accessibility or lower): a left
/// click on a tile logs the tile, its region and its terrain type instead of opening what lies there; a right click
/// goes back to the plain world cursor.
/// </summary>
public class GodWorldCursor : WorldCursor
{
	protected override void OnCursorClick(Cyrotor.Unity.View.MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		if (mouseButton == Cyrotor.Unity.View.MouseButton.Left && WorldCursor.HighlightedWorldPosition.IsValid)
		{
			IGameService gameService = Services.GetService<IGameService>();
			IWorldPositionningService worldPositionningService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IWorldPositionningService>() : null;
			if (worldPositionningService != null)
			{
				Region region = worldPositionningService.GetRegion(WorldCursor.HighlightedWorldPosition);
				Cyrotor.Diagnostics.Diagnostics.Log("God cursor: tile {0}, region {1} '{2}', terrain type {3}.", WorldCursor.HighlightedWorldPosition, (region != null) ? region.Index : -1, (region != null) ? region.LocalizedName : string.Empty, worldPositionningService.GetTerrainType(WorldCursor.HighlightedWorldPosition));
			}
			return;
		}
		if (mouseButton == Cyrotor.Unity.View.MouseButton.Right)
		{
			this.ChangeCursor(typeof(WorldCursor), null, null);
			return;
		}
		base.OnCursorClick(mouseButton, cursorTargets);
	}
}
