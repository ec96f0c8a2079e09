/*
 * Lists the simulation effects of the terrain and biome at a map tile. OnLoadGame fetches the
 * world positioning service and three databases, and OnUnloadGame clears them, so OnShow depends
 * on a loaded game. OnShow takes a position from the context, either a WorldPosition or an
 * IWorldPositionable. DisplayTerrain maps the tile's terrain and biome bytes to mapping names and
 * sends each matching layer to DisplaySimulationLayer. That method parses the descriptors named by
 * the layer's samples into the shared effect list. An empty list unloads the mapper instead of
 * loading it.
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

public class PanelFeatureEffects_WorldPosition : PanelFeatureEffects
{
	private IWorldPositionningService worldPositionningService;

	public PanelFeatureEffects_WorldPosition()
	{
	}

	private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }

	private IDatabase<TerrainTypeMapping> TerrainTypeMappingDatabase { get; set; }

	private IDatabase<BiomeTypeMapping> BiomeTypeMappingDatabase { get; set; }

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// The service and databases are fetched only after the base game load has finished.
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		this.TerrainTypeMappingDatabase = Databases.GetDatabase<TerrainTypeMapping>(false);
		this.BiomeTypeMappingDatabase = Databases.GetDatabase<BiomeTypeMapping>(false);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> effectDescriptions = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
		// Any other context leaves the position Invalid. No terrain is read, and the empty list
		// leads to UnloadEffects.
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
			this.DisplayTerrain(worldPosition, effectDescriptions);
		}
		// An empty list calls UnloadEffects instead of loading nothing, so a tile without effects
		// clears the mapper.
		if (effectDescriptions.Count > 0)
		{
			this.EffectMapper.LoadEffects(effectDescriptions);
		}
		else
		{
			this.EffectMapper.UnloadEffects();
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.worldPositionningService = null;
		this.SimulationDescriptorDatabase = null;
		this.TerrainTypeMappingDatabase = null;
		this.BiomeTypeMappingDatabase = null;
		base.OnUnloadGame(game);
	}

	private void DisplayTerrain(WorldPosition worldPosition, List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> effectDescriptions)
	{
		// Terrain and biome are stored per tile as bytes. Each byte is turned into a mapping name,
		// and that name keys the matching database.
		byte terrainType = this.worldPositionningService.GetTerrainType(worldPosition);
		StaticString terrainTypeMappingName = this.worldPositionningService.GetTerrainTypeMappingName(terrainType);
		byte biomeType = this.worldPositionningService.GetBiomeType(worldPosition);
		StaticString biomeTypeMappingName = this.worldPositionningService.GetBiomeTypeMappingName(biomeType);
        TerrainTypeMapping terrainTypeMapping;
		if (this.TerrainTypeMappingDatabase.TryGetValue(terrainTypeMappingName, out terrainTypeMapping))
		{
			// A terrain mapping with no layers adds no effects; the biome effects are still
			// collected.
			for (int i = 0; terrainTypeMapping.Layers != null && i < terrainTypeMapping.Layers.Length; i++)
			{
				// A layer counts only if both its name and its type equal
				// DepartmentOfTheInterior's simulation layer name and type.
				if (!(terrainTypeMapping.Layers[i].Name != DepartmentOfTheInterior.SimulationLayerName))
				{
					if (!(terrainTypeMapping.Layers[i].Type != DepartmentOfTheInterior.SimulationLayerType))
					{
						this.DisplaySimulationLayer(terrainTypeMapping.Layers[i], effectDescriptions);
					}
				}
			}
		}
        BiomeTypeMapping biomeTypeMapping;
		if (this.BiomeTypeMappingDatabase.TryGetValue(biomeTypeMappingName, out biomeTypeMapping))
		{
			// Returning here skips only the biome. Terrain effects already added stay in the list,
			// and OnShow still loads them.
			if (biomeTypeMapping.Layers == null)
			{
				return;
			}
			for (int j = 0; j < biomeTypeMapping.Layers.Length; j++)
			{
				if (!(biomeTypeMapping.Layers[j].Name != DepartmentOfTheInterior.SimulationLayerName))
				{
					if (!(biomeTypeMapping.Layers[j].Type != DepartmentOfTheInterior.SimulationLayerType))
					{
						this.DisplaySimulationLayer(biomeTypeMapping.Layers[j], effectDescriptions);
					}
				}
			}
		}
	}

	private void DisplaySimulationLayer(SimulationLayer layer, List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> effectDescriptions)
	{
		// Each sample's Value names a SimulationDescriptor. Samples whose name is not in the
		// database add nothing.
		for (int i = 0; i < layer.Samples.Length; i++)
		{
			SimulationDescriptor simulationDescriptor;
			if (this.SimulationDescriptorDatabase.TryGetValue(layer.Samples[i].Value, out simulationDescriptor))
			{
				// Every descriptor is parsed with "ClassCity" as its class argument, and the
				// results are appended to the shared list.
				this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, effectDescriptions, "ClassCity", false, null, true);
			}
		}
	}
}
