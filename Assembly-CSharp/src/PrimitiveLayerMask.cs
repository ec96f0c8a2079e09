/*
 * Flags enum on a 64-bit unsigned base that names world rendering layers. Each member takes its
 * own single bit, from bit 0 for Default up to bit 30 for EdgesOfTheWorld, so layers combine with
 * bitwise OR and are tested with AND. Bits 31 to 63 are unassigned. Several layers come in pairs,
 * where an Fx bit directly follows its base layer, such as POI and POIFx.
 */
using System;

[Flags]
public enum PrimitiveLayerMask : ulong
{
	Default = 0x0000000000000001UL,
	Terrain = 0x0000000000000002UL,
	Water = 0x0000000000000004UL,
	Vegetation = 0x0000000000000008UL,
	VegetationIcons = 0x0000000000000010UL,
	Cliff = 0x0000000000000020UL,
	Cliff2D = 0x0000000000000040UL,
	Ridge = 0x0000000000000080UL,
	Decal = 0x0000000000000100UL,
	City = 0x0000000000000200UL,
	RegionLine = 0x0000000000000400UL,
	LevelLine = 0x0000000000000800UL,
	RiverLine = 0x0000000000001000UL,
	Anomaly = 0x0000000000002000UL,
	AnomalyFx = 0x0000000000004000UL,
	POI = 0x0000000000008000UL,
	POIFx = 0x0000000000010000UL,
	WorldConstruction = 0x0000000000020000UL,
	WorldConstructionFx = 0x0000000000040000UL,
	WorldDistrict = 0x0000000000080000UL,
	WorldDistrictFx = 0x0000000000100000UL,
	WaterPOIFx = 0x0000000000200000UL,
	POIType = 0x0000000000400000UL,
	POITypeFx = 0x0000000000800000UL,
	Marker = 0x0000000001000000UL,
	Icons = 0x0000000002000000UL,
	Fids = 0x0000000004000000UL,
	RegionText = 0x0000000008000000UL,
	BattleArrow = 0x0000000010000000UL,
	BattleHealth = 0x0000000020000000UL,
	EdgesOfTheWorld = 0x0000000040000000UL
}
