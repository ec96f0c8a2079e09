/*
 * Service contract that answers per-tile questions about the World: anomaly, biome, terrain, river
 * and region data, exploration bits, ridges, constructibility and exploitability. It also covers
 * grid geometry such as distance, direction, orientation and neighbour tiles. Byte or short codes
 * returned for a tile are turned into StaticString names by the matching Get...MappingName method.
 * It also finds the army or district at a position and lists targets within range of an army.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IWorldPositionningService : IService
{
	World World { get; }

	byte GetAnomalyType(WorldPosition position);

	StaticString GetAnomalyTypeMappingName(byte terrainType);

	Army GetArmyAtPosition(WorldPosition worldPosition);

	byte GetBiomeType(WorldPosition position);

	StaticString GetBiomeTypeMappingName(byte biomeType);

	Vector2 GetDirection(WorldPosition worldPosition, WorldPosition lookAtWorldPosition);

	int GetDistance(WorldPosition left, WorldPosition right);

	District GetDistrict(WorldPosition worldPosition);

	int GetExplorationBits(WorldPosition position);

	/// <summary>
	/// The distance defaults to 1, which gives the adjacent tile in that direction.
	/// </summary>
	WorldPosition GetNeighbourTile(WorldPosition worldPosition, WorldOrientation direction, int distance = 1);

	WorldOrientation GetOrientation(WorldPosition worldPosition, WorldPosition lookAtWorldPosition);

	Region GetRegion(WorldPosition position);

	Region GetRegion(short regionIndex);

	short GetRegionIndex(WorldPosition position);

	short GetRiverId(WorldPosition position);

	StaticString GetRiverTypeMappingName(short riverId);

	byte GetTerrainType(WorldPosition position);

	StaticString GetTerrainTypeMappingName(byte terrainType);

	bool HasRidge(WorldPosition position);

	bool TryGetListOfTargetInRange(Army army, int empireIndex, bool targetMajorOnly, out List<IWorldPositionable> targetList);

	/// <summary>
	/// The bits argument defaults to 0 in this overload and in the other one.
	/// </summary>
	bool IsConstructible(WorldPosition position, int bits = 0);

	bool IsConstructible(WorldPosition position, StaticString pointOfInterestTemplateProperty, int bits = 0);

	bool IsExploitable(WorldPosition position, int bits = 0);
}
