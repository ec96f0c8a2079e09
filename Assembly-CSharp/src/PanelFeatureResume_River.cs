/*
 * Titles the resume with the river at a world position and, when modifiers are enabled, lists that
 * river's effects. The river id leads to a mapping name. That name gives the GUI title and also
 * keys the RiverTypeMapping, whose matching layer samples name the simulation descriptors to
 * parse. OnLoadGame fetches the service and databases, and OnUnloadGame clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class PanelFeatureResume_River : PanelFeatureResume
{
	private IWorldPositionningService worldPositionningService;

	public override StaticString InternalName
	{
		get
		{
			return "Resume_River";
		}
	}

	private IDatabase<RiverTypeMapping> RiverTypeMappingDatabase { get; set; }

	private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		this.RiverTypeMappingDatabase = Databases.GetDatabase<RiverTypeMapping>(false);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.HeaderTitle.Text = string.Empty;
		this.EffectMapper.LoadEffects(null);
		WorldPosition worldPosition = WorldPosition.Invalid;
		// The context may be a WorldPosition itself or any positionable object. Any other context
		// leaves the position invalid, so no title is set.
		if (this.context is WorldPosition)
		{
			worldPosition = (WorldPosition)this.context;
		}
		else if (this.context is IWorldPositionable)
		{
			IWorldPositionable worldPositionable = this.context as IWorldPositionable;
			worldPosition = worldPositionable.WorldPosition;
		}
		if (worldPosition.IsValid)
		{
			short riverId = this.worldPositionningService.GetRiverId(worldPosition);
			// A negative id means the tile has no river. The header then stays empty and the base
			// show hides the feature.
			if (riverId >= 0)
			{
				StaticString riverName = this.worldPositionningService.GetRiverTypeMappingName(riverId);
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(riverName, out guiElement))
				{
					this.HeaderTitle.Text = guiElement.Title;
				}
				else
				{
					// When no GUI element exists for the river name, the header falls back to this
					// fixed key.
					this.HeaderTitle.Text = "%RiverTitle";
				}
				if (this.DisplayModifiers)
				{
					List<EffectDescription> effectDescriptions = new List<EffectDescription>();
					this.DoDisplayModifiers(riverName, effectDescriptions);
					if (effectDescriptions.Count > 0)
					{
						this.EffectMapper.LoadEffects(effectDescriptions);
					}
				}
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.worldPositionningService = null;
		this.SimulationDescriptorDatabase = null;
		this.RiverTypeMappingDatabase = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// anomalyTypeName receives the river mapping name from OnShow. Only the layers whose name and
	/// type both equal DepartmentOfTheInterior's simulation layer name and type are passed on, and
	/// a missing mapping or null Layers adds nothing.
	/// </summary>
	private void DoDisplayModifiers(StaticString anomalyTypeName, List<EffectDescription> effectDescriptions)
	{
		RiverTypeMapping riverTypeMapping = null;
		if (this.RiverTypeMappingDatabase.TryGetValue(anomalyTypeName, out riverTypeMapping))
		{
			if (riverTypeMapping.Layers == null)
			{
				return;
			}
			for (int i = 0; i < riverTypeMapping.Layers.Length; i++)
			{
				if (!(riverTypeMapping.Layers[i].Name != DepartmentOfTheInterior.SimulationLayerName))
				{
					if (!(riverTypeMapping.Layers[i].Type != DepartmentOfTheInterior.SimulationLayerType))
					{
						this.DisplaySimulationLayer(riverTypeMapping.Layers[i], effectDescriptions);
					}
				}
			}
		}
	}

	/// <summary>
	/// Each sample value is looked up as a descriptor name, and unknown names are skipped. Each
	/// descriptor found is parsed with class "ClassCity" into the caller's list.
	/// </summary>
	private void DisplaySimulationLayer(SimulationLayer layer, List<EffectDescription> effectDescriptions)
	{
		for (int i = 0; i < layer.Samples.Length; i++)
		{
			SimulationDescriptor descriptor;
			if (this.SimulationDescriptorDatabase.TryGetValue(layer.Samples[i].Value, out descriptor))
			{
				this.simulationEffectParser.ParseSimulationDescriptor(descriptor, effectDescriptions, "ClassCity", false, null, true);
			}
		}
	}
}
