/*
 * Defines a unit skill as a constructible element read from XML, with an ordered array of levels
 * and a list of prerequisite groups. Each prerequisite group is written in XML as one string whose
 * alternatives are separated by '|'. It is parsed into an array of names, so the prerequisites
 * become a list of name arrays. Callers ask for a level's abilities, simulation descriptors or
 * parent descriptors by zero-based index. They get an empty sequence when the index is out of
 * range or the data is missing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class UnitSkill : ConstructibleElement, ILevelDescriptorEffectProvider
{
	public UnitSkill()
	{
		// Created here so the XML setter can call Clear on it without a null check.
		this.UnitSkillPrerequisites = new List<StaticString[]>();
		base.DefaultClass = UnitDesign.ReadOnlyDefaultClass;
	}

	[XmlElement(ElementName = "UnitSkillLevel", Type = typeof(UnitSkillLevel))]
	public UnitSkillLevel[] UnitSkillLevels { get; set; }

	[XmlIgnore]
	public List<StaticString[]> UnitSkillPrerequisites { get; set; }

	[XmlElement(ElementName = "UnitSkillPrerequisite")]
	public string[] XmlSerializableUnitSkillPrerequisites
	{
		get
		{
			if (this.UnitSkillPrerequisites == null)
			{
				return null;
			}
			StringBuilder stringBuilder = new StringBuilder();
			string[] prerequisiteGroups = new string[this.UnitSkillPrerequisites.Count];
			// Turns each group back into one string: an empty group becomes an empty string, a
			// single name stands alone, and several names are joined with '|', so {A, B} gives
			// "A|B".
			for (int i = 0; i < this.UnitSkillPrerequisites.Count; i++)
			{
				if (this.UnitSkillPrerequisites[i].Length == 0)
				{
					prerequisiteGroups[i] = string.Empty;
				}
				else if (this.UnitSkillPrerequisites[i].Length == 1)
				{
					prerequisiteGroups[i] = this.UnitSkillPrerequisites[i][0];
				}
				else
				{
					// The builder is shared across groups, so it is emptied before each one.
					stringBuilder.Length = 0;
					for (int j = 0; j < this.UnitSkillPrerequisites[i].Length; j++)
					{
						if (j > 0)
						{
							stringBuilder.Append('|');
						}
						stringBuilder.Append(this.UnitSkillPrerequisites[i][j]);
					}
					prerequisiteGroups[i] = stringBuilder.ToString();
				}
			}
			return prerequisiteGroups;
		}
		set
		{
			this.UnitSkillPrerequisites.Clear();
			if (value != null)
			{
				for (int i = 0; i < value.Length; i++)
				{
					// Splits each entry on '|' and trims each part, so "A | B" becomes {A, B}; an
					// empty entry becomes a group holding one empty name.
					string[] names = value[i].Split(new char[]
					{
						'|'
					});
					this.UnitSkillPrerequisites.Add(Array.ConvertAll<string, StaticString>(names, (string match) => match.Trim()));
				}
			}
		}
	}

	public int LevelCount
	{
		get
		{
			if (this.UnitSkillLevels == null)
			{
				return 0;
			}
			return this.UnitSkillLevels.Length;
		}
	}

	public IEnumerable<UnitAbilityReference> GetAbilitiesForLevel(int levelIndex)
	{
		// Bounds and null checks come before indexing, so a negative or too-large index, missing
		// levels or missing abilities end the sequence without throwing.
		if (this.UnitSkillLevels == null || this.UnitSkillLevels.Length <= levelIndex || levelIndex < 0 || this.UnitSkillLevels[levelIndex].UnitAbilities == null)
		{
			yield break;
		}
		int index = 0;
		while (index < this.UnitSkillLevels[levelIndex].UnitAbilities.Length)
		{
			yield return this.UnitSkillLevels[levelIndex].UnitAbilities[index];
			index++;
		}
		yield break;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptorsForLevel(int levelIndex)
	{
		// Uses the same guards; the level's descriptor array is resolved lazily and may hold null
		// entries for references that were not found.
		if (this.UnitSkillLevels == null || this.UnitSkillLevels.Length <= levelIndex || levelIndex < 0 || this.UnitSkillLevels[levelIndex].SimulationDescriptors == null)
		{
			yield break;
		}
		int index = 0;
		while (index < this.UnitSkillLevels[levelIndex].SimulationDescriptors.Length)
		{
			yield return this.UnitSkillLevels[levelIndex].SimulationDescriptors[index];
			index++;
		}
		yield break;
	}

	public IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptorsForLevel(int levelIndex)
	{
		// Parent descriptor references are yielded as read from XML, without any database lookup.
		if (this.UnitSkillLevels == null || this.UnitSkillLevels.Length <= levelIndex || levelIndex < 0 || this.UnitSkillLevels[levelIndex].ParentSimulationDescriptors == null)
		{
			yield break;
		}
		int index = 0;
		while (index < this.UnitSkillLevels[levelIndex].ParentSimulationDescriptors.Length)
		{
			yield return this.UnitSkillLevels[levelIndex].ParentSimulationDescriptors[index];
			index++;
		}
		yield break;
	}
}
