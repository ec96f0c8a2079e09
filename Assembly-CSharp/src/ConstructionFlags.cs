/*
 * Holds shared StaticString flag names for constructions, each one's text matching its field name,
 * so callers can refer to a flag through a field rather than a literal.
 */
using Cyrotor;

public static class ConstructionFlags
{
	public static StaticString Affinity = "Affinity";

	public static StaticString Disable = "Disable";

	public static StaticString Discard = "Discard";

	public static StaticString InstantCost = "InstantCost";

	public static StaticString Prerequisite = "Prerequisite";

	public static StaticString DiplomaticTradableEmpireWhichReceives = "DiplomaticTradableEmpireWhichReceives";

	public static StaticString DiplomaticTradableEmpireWhichProvides = "DiplomaticTradableEmpireWhichProvides";
}
