/*
 * Gives per-level effects: for a level index it returns abilities, simulation descriptors and
 * parent descriptor references. LevelCount gives the number of levels, and DefaultClass gives a
 * default class.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface ILevelDescriptorEffectProvider
{
    StaticString DefaultClass { get; }

    int LevelCount { get; }

    IEnumerable<UnitAbilityReference> GetAbilitiesForLevel(int levelIndex);

    IEnumerable<SimulationDescriptor> GetDescriptorsForLevel(int levelIndex);

    IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptorsForLevel(int levelIndex);
}
