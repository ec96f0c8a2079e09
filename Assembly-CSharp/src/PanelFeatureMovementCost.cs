/*
 * Shows the ground movement cost of a tile, taken from a WorldPosition or IWorldPositionable
 * context. The pathfinding service is fetched on game load and dropped on unload. An infinite cost
 * shows localized text; any other cost is formatted and followed by the movement symbol.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureMovementCost : GuiPanelFeature
{
	public const string Separator = " ";

	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;

	private IPathfindingService pathFindingService;

	public override StaticString InternalName
	{
		get
		{
			return "MovementCost";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.pathFindingService = base.Game.Services.GetService<IPathfindingService>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Cleared first so an invalid position leaves the value empty.
		this.CostValue.Text = string.Empty;
		WorldPosition worldPosition = WorldPosition.Invalid;
		if (this.context is WorldPosition)
		{
			worldPosition = (WorldPosition)base.context;
		}
		else if (this.context is IWorldPositionable)
		{
			worldPosition = (this.context as IWorldPositionable).WorldPosition;
		}
		if (worldPosition.IsValid)
		{
			// By default the value sits past the title's width plus three of the title's left
			// margins.
			this.CostValue.AgeTransform.PixelMarginLeft = this.CostTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.CostTitle.Text), false, false) + 3f * this.CostTitle.AgeTransform.PixelMarginLeft;
			float tileCost = this.pathFindingService.GetTileCost(worldPosition, PathfindingMovementCapacity.Ground);
			// An infinite cost is shown as the "%FeatureInfinityMovementTitle" text instead of a
			// number.
			if (float.IsInfinity(tileCost))
			{
				this.CostValue.Text = AgeLocalizer.Instance.LocalizeString("%FeatureInfinityMovementTitle");
			}
			else
			{
				this.CostValue.Text = string.Format("{0}{1}", GuiFormater.FormatGui(tileCost, false, false, false, 1), base.GuiService.FormatSymbol(SimulationProperties.Movement));
			}
			// When value and title share a top margin, which puts them on the same row, the offset
			// is recomputed with two margins and the title's ForceCaps setting.
			if (this.CostValue.AgeTransform.PixelMarginTop == this.CostTitle.AgeTransform.PixelMarginTop)
			{
				this.CostValue.AgeTransform.PixelMarginLeft = 2f * this.CostTitle.AgeTransform.PixelMarginLeft + this.CostTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.CostTitle.Text), this.CostTitle.ForceCaps, false);
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.pathFindingService = null;
		base.OnUnloadGame(game);
	}
}
