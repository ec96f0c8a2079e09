/*
 * Titles a tile with its terrain name. A ridge comes first, then a wasteland region, then the name
 * mapped from the terrain type. An invalid position uses the mapping name of terrain type 0. The
 * positioning service is fetched in OnLoadGame and cleared in OnUnloadGame.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class PanelFeatureTerrainTitle : GuiPanelFeature
{
	public override StaticString InternalName
	{
		get
		{
			return "TerrainTitle";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		WorldPosition worldPosition = WorldPosition.Invalid;
		if (this.context is WorldPosition)
		{
			worldPosition = (WorldPosition)this.context;
		}
		else if (this.context is IWorldPositionable)
		{
			worldPosition = (this.context as IWorldPositionable).WorldPosition;
		}
		byte terrainType = 0;
		StaticString terrainTypeName;
		if (worldPosition.IsValid)
		{
			if (this.worldPositionningService.HasRidge(worldPosition))
			{
				terrainTypeName = "Ridge";
			}
			else
			{
				Region region = this.worldPositionningService.GetRegion(worldPosition);
				// A null region is not treated as wasteland, so the terrain type is used.
				if (region != null && region.IsWasteland)
				{
					terrainTypeName = "Wasteland";
				}
				else
				{
					terrainType = this.worldPositionningService.GetTerrainType(worldPosition);
					terrainTypeName = this.worldPositionningService.GetTerrainTypeMappingName(terrainType);
				}
			}
		}
		else
		{
			terrainTypeName = this.worldPositionningService.GetTerrainTypeMappingName(terrainType);
		}
		GuiElement guiElement;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(terrainTypeName, out guiElement))
		{
			this.Title.Text = guiElement.Title;
		}
		else
		{
			// Without a GUI element, the raw terrain name is shown with "(TEMP)" in front.
			this.Title.Text = "(TEMP)" + terrainTypeName;
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.worldPositionningService = null;
		base.OnUnloadGame(game);
	}

	public AgePrimitiveLabel Title;

	private IWorldPositionningService worldPositionningService;
}
