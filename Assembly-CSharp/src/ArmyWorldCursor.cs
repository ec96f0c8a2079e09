using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

/// <summary>
/// The cursor of a selected army (opened by its cursor target with the target and the world army): it keeps the
/// army in view, shows the path from the army to the highlighted tile, and a right click sends the army there. A right
/// click on another entity attacks an army of another empire (from the tile beside it when it is not beside the army),
/// or opens the army actions on that target (to be executed from the tile beside it when it is not beside). A
/// right drag of selected units onto a neighbouring tile transfers them, as the garrison cursor does; no unit is
/// selected when the cursor opens.
/// </summary>
public class ArmyWorldCursor : GarrisonWorldCursor
{
	public ArmyWorldCursor()
	{
		this.IsAbleToBackOnRightClick = false;
	}

	public Army Army { get; private set; }

	public WorldArmy WorldArmy { get; private set; }

	public override IGarrison Garrison
	{
		get { return this.Army; }
	}

	protected override WorldPosition GarrisonPosition
	{
		get { return (this.Army != null) ? this.Army.WorldPosition : WorldPosition.Invalid; }
	}

	[Ancillary]
	protected IPathRendererService PathRendererService { get; private set; }

	private WorldPath TemporaryWorldPath { get; set; }

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (this.TemporaryWorldPath != null)
		{
			WorldCursor.HighlightedWorldPositionChange -= this.WorldCursor_HighlightedWorldPositionChange;
			this.RemovePath();
			this.TemporaryWorldPath = null;
		}

		this.Army = null;
		this.WorldArmy = null;
		if (!activate)
		{
			return;
		}

		this.WorldArmy = Array.Find(parameters ?? new object[0], parameter => parameter is WorldArmy) as WorldArmy;
		if (this.WorldArmy == null && this.CursorTarget is ArmyWorldCursorTarget)
		{
			this.WorldArmy = (this.CursorTarget as ArmyWorldCursorTarget).WorldArmy;
		}

		if (this.WorldArmy == null || this.WorldArmy.Army == null)
		{
			base.Back();
			return;
		}

		this.Army = this.WorldArmy.Army;
		base.Focus(this.Army, true);
		base.ChangeSelection(new Unit[0]);
		this.TemporaryWorldPath = new WorldPath();
		WorldCursor.HighlightedWorldPositionChange += this.WorldCursor_HighlightedWorldPositionChange;
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		WorldPosition destination = WorldCursor.HighlightedWorldPosition;
		if (mouseButton != MouseButton.Right || this.Army == null || !destination.IsValid || destination == this.Army.WorldPosition)
		{
			return;
		}

		// A right release over a neighbour that takes the selected units was a transfer (OnCursorUp).
		if (this.SelectedUnits != null && this.SelectedUnits.Length > 0 && this.IsTransferable(destination))
		{
			return;
		}

		WorldEntity target = Array.ConvertAll(cursorTargets ?? new Cyrotor.Unity.View.CursorTarget[0], cursorTarget => cursorTarget.GetComponent<WorldEntity>()).FirstOrDefault(entity => entity != null && entity.GameEntity != null && entity.GameEntity != this.Army);
		if (target == null)
		{
			this.Army.Empire.PlayerControllers.Client.PostOrder(new OrderGoTo(this.Army.Empire.Index, this.Army.GUID, destination));
		}
		else
		{
			this.RightClick(target.GameEntity, target.WorldPosition);
		}

		this.RemovePath();
	}

	/// <summary>
	/// Attacks an army of another empire, else opens the army actions on the target; a target that is not beside the
	/// army is reached by the shortest path to a tile beside it.
	/// </summary>
	private void RightClick(IGameEntity target, WorldPosition position)
	{
		WorldPath besidePath = new WorldPath();
		if (this.WorldPositionningService.GetDistance(this.Army.WorldPosition, position) > 1)
		{
			PathfindingResult shortest = Enumerable.Range(0, 6).Select(direction => this.PathfindingService.FindPath(this.Army, this.Army.WorldPosition, this.WorldPositionningService.GetNeighbourTile(position, (WorldOrientation)direction, 1), PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies, null)).Where(result => result != null).OrderBy(result => result.CompletPathLength).FirstOrDefault();
			if (shortest != null)
			{
				besidePath.Build(this.Army, shortest, shortest.CompletPathLength + 1);
			}
		}

		Army army = target as Army;
		if (army != null && army.Empire != this.Army.Empire)
		{
			this.Army.Empire.PlayerControllers.Client.PostOrder((besidePath.Length == 0) ? new OrderAttack(this.Army.Empire.Index, this.Army.GUID, army.GUID) : new OrderGoToAndAttack(this.Army.Empire.Index, this.Army.GUID, army.GUID, besidePath));
		}
		else
		{
			Services.GetService<IGuiService>().GetGuiPanel<ArmyActionModalPanel>().Show((besidePath.Length == 0) ? new object[] { this.Army, target } : new object[] { this.Army, target, besidePath.Destination });
		}
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		this.PathRendererService = (technique != null) ? technique.GetService<IPathRendererService>() : null;
	}

	private void RemovePath()
	{
		if (this.PathRendererService != null && this.TemporaryWorldPath != null)
		{
			this.PathRendererService.RemovePath(this.TemporaryWorldPath);
			this.TemporaryWorldPath.Clear();
		}
	}

	private void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
	{
		this.RemovePath();
		if (this.Army == null || this.PathfindingService == null || !e.WorldPosition.IsValid || e.WorldPosition == this.Army.WorldPosition)
		{
			return;
		}

		PathfindingResult pathfindingResult = this.PathfindingService.FindPath(this.Army, this.Army.WorldPosition, e.WorldPosition);
		if (pathfindingResult != null && this.PathRendererService != null)
		{
			this.TemporaryWorldPath.Build(this.Army, pathfindingResult, pathfindingResult.CompletPathLength + 1);
			this.PathRendererService.RenderPath(this.TemporaryWorldPath, this.Army.WorldPosition);
		}
	}
}
