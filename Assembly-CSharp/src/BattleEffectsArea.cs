/*
 * The BattleEffectsArea element of a battle action: a group of battle effects read from XML like
 * BattleEffects, kept apart by its element name.
 */
using System;

/// <summary>
/// A <see cref="BattleEffects"/> group that a battle action names as an area.
/// </summary>
public class BattleEffectsArea : BattleEffects
{
}
