/*
 * Titles the resume with a point of interest. It comes from the context directly, or is found by
 * matching the context's world position against the points of interest of its region. An improved
 * point takes the improvement's GUI title and may list effects from the context's descriptors. An
 * unimproved point shows its template title only when the active player's empire can see it. The
 * services come from OnLoadGame and are cleared in OnUnloadGame.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureResume_PointOfInterest : PanelFeatureResume
{
	private IWorldPositionningService worldPositionningService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public PanelFeatureResume_PointOfInterest()
	{
	}

	public override StaticString InternalName
	{
		get
		{
			return "Resume_PointOfInterest";
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.HeaderTitle.Text = string.Empty;
		this.EffectMapper.LoadEffects(null);
		PointOfInterest pointOfInterest = null;
		if (this.context is PointOfInterest)
		{
			pointOfInterest = (this.context as PointOfInterest);
		}
		else if (this.context is IWorldPositionable)
		{
			IWorldPositionable worldPositionable = this.context as IWorldPositionable;
			Region region = this.worldPositionningService.GetRegion(worldPositionable.WorldPosition);
			// The first point whose position equals the context's position wins. No match leaves
			// it null and the header empty.
			for (int i = 0; i < region.PointOfInterests.Length; i++)
			{
				if (region.PointOfInterests[i].WorldPosition == worldPositionable.WorldPosition)
				{
					pointOfInterest = region.PointOfInterests[i];
					break;
				}
			}
		}
		if (pointOfInterest != null)
		{
			GuiElement guiElement;
			if (pointOfInterest.PointOfInterestImprovement != null)
			{
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(pointOfInterest.PointOfInterestImprovement.Name, out guiElement))
				{
					this.HeaderTitle.Text = guiElement.Title;
				}
				if (this.DisplayModifiers)
				{
					List<EffectDescription> effectDescriptions = new List<EffectDescription>();
					// The effects come from the context's own descriptors, parsed with the
					// provider's default class, not from the point itself.
					if (this.context is IDescriptorEffectProvider)
					{
						IDescriptorEffectProvider descriptorEffectProvider = this.context as IDescriptorEffectProvider;
						IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> descriptors = descriptorEffectProvider.GetDescriptors();
						if (descriptors != null)
						{
							foreach (Cyrotor.Unity.Simulation.SimulationDescriptor descriptor in descriptors)
							{
								this.simulationEffectParser.ParseSimulationDescriptor(descriptor, effectDescriptions, descriptorEffectProvider.DefaultClass, false, null, true);
							}
						}
					}
					// Loaded only when something was parsed. Otherwise the reset at the start of
					// OnShow stays in place.
					if (effectDescriptions.Count > 0)
					{
						this.EffectMapper.LoadEffects(effectDescriptions);
					}
				}
			}
			else if (DepartmentOfTheInterior.IsPointOfInterestVisible(this.playerControllerRepositoryService.ActivePlayerController.Empire, pointOfInterest) && base.GuiService.GuiPanelHelper.TryGetGuiElement(pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName, out guiElement))
			{
				// Reached only when the point has no improvement. The title requires both
				// visibility to the active empire and a GUI element named after the point's
				// template.
				this.HeaderTitle.Text = guiElement.Title;
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.worldPositionningService = null;
		this.playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}
}
