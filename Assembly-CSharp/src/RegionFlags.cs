/*
 * Bit flags on an unsigned base that describe a region's kind. Default sets no flag.
 */
using System;

[Flags]
public enum RegionFlags : uint
{
	Default = 0u,
	Oceanic = 1u,
	WastesNS = 2u,
	WastesEW = 4u,
	Continent = 8u
}
