/*
 * Titles the resume with the anomaly found at a world position. When modifiers are enabled, it
 * also lists the effects of that anomaly's simulation descriptors. OnLoadGame fetches the
 * positioning service and the two databases that OnShow and its helpers read, and OnUnloadGame
 * clears them. OnShow resets the header and effects, fills them from the context, then lets the
 * base class size and show the feature.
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

public class PanelFeatureResume_Anomaly : PanelFeatureResume
{
	private IWorldPositionningService worldPositionningService;

	public override StaticString InternalName
	{
		get
		{
			return "Resume_Anomaly";
		}
		protected set
		{
		}
	}

	private IDatabase<AnomalyTypeMapping> AnomalyTypeMappingDatabase { get; set; }

	private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		this.AnomalyTypeMappingDatabase = Databases.GetDatabase<AnomalyTypeMapping>(false);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.HeaderTitle.Text = string.Empty;
		// Cleared first so that effects from an earlier context do not remain when none are found
		// now.
		this.EffectMapper.LoadEffects(null);
		WorldPosition worldPosition = WorldPosition.Invalid;
		// The context may be a WorldPosition itself or any positionable object. Any other context
		// leaves the position invalid.
		if (this.context is WorldPosition)
		{
			worldPosition = (WorldPosition)this.context;
		}
		else if (this.context is IWorldPositionable)
		{
			worldPosition = (this.context as IWorldPositionable).WorldPosition;
		}
		// An invalid position keeps anomaly type 0, and that type is still mapped to a name and
		// looked up.
		byte anomalyType = 0;
		if (worldPosition.IsValid)
		{
			anomalyType = this.worldPositionningService.GetAnomalyType(worldPosition);
		}
		StaticString anomalyTypeName = this.worldPositionningService.GetAnomalyTypeMappingName(anomalyType);
		GuiElement guiElement;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(anomalyTypeName, out guiElement))
		{
			this.HeaderTitle.Text = guiElement.Title;
		}
		if (this.DisplayModifiers)
		{
			List<EffectDescription> effectDescriptions = new List<EffectDescription>();
			this.DoDisplayModifiers(anomalyTypeName, effectDescriptions);
			if (effectDescriptions.Count > 0)
			{
				this.EffectMapper.LoadEffects(effectDescriptions);
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.worldPositionningService = null;
		this.SimulationDescriptorDatabase = null;
		this.AnomalyTypeMappingDatabase = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Looks up the anomaly's mapping by name and passes on only the layers whose name and type
	/// both equal DepartmentOfTheInterior's simulation layer name and type. A missing mapping or
	/// null Layers adds nothing.
	/// </summary>
	private void DoDisplayModifiers(StaticString anomalyTypeName, List<EffectDescription> effectDescriptions)
	{
		AnomalyTypeMapping anomalyTypeMapping = null;
		if (this.AnomalyTypeMappingDatabase.TryGetValue(anomalyTypeName, out anomalyTypeMapping))
		{
			if (anomalyTypeMapping.Layers == null)
			{
				return;
			}
			for (int i = 0; i < anomalyTypeMapping.Layers.Length; i++)
			{
				if (!(anomalyTypeMapping.Layers[i].Name != DepartmentOfTheInterior.SimulationLayerName))
				{
					if (!(anomalyTypeMapping.Layers[i].Type != DepartmentOfTheInterior.SimulationLayerType))
					{
						this.DisplaySimulationLayer(anomalyTypeMapping.Layers[i], effectDescriptions);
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
