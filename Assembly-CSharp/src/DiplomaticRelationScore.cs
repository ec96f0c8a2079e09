/*
 * Keeps a diplomatic relation score as the sum of modifiers, grouped by definition name. Each
 * name's ModifiersData totals its modifiers' trend and value. A summed trend beyond the
 * definition's cumulative limits scales that name's modifier trends down proportionally. Summed
 * values are clamped per name, then added into Value, which is clamped to the score range.
 * AddModifier, RemoveModifiers, EndTurnUpdate and ReadXml end with RefreshScore, so Value and
 * Trend follow each change to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class DiplomaticRelationScore : IXmlSerializable, IRelationScoreProvider
{
	/// <summary>
	/// Per-name totals that are zeroed and rebuilt by the owner on each refresh rather than kept
	/// incrementally.
	/// </summary>
	public class ModifiersData
	{
		public float TotalTrend;

		public float TotalValue;

		public DiplomaticRelationScoreModifierDefinition Definition
		{
			get;
			private set;
		}

		public ModifiersData(DiplomaticRelationScoreModifierDefinition definition)
		{
			Definition = definition;
		}

		/// <summary>
		/// Returns the factor that pulls the summed trend back into the cumulative range. With
		/// maximum 10 and TotalTrend 20 it is 10/20 = 0.5, with minimum -10 and TotalTrend -40 it
		/// is 0.25, and inside the range it is 1; Abs keeps the factor positive.
		/// </summary>
		public float ComputeTrendRatio()
		{
			float maximumCumulativeTrendValue = Definition.MaximumCumulativeTrendValue;
			float minimumCumulativeTrendValue = Definition.MinimumCumulativeTrendValue;
			return Mathf.Abs((float)((!(TotalTrend > maximumCumulativeTrendValue)) ? ((!(TotalTrend < minimumCumulativeTrendValue)) ? 1f : (minimumCumulativeTrendValue / TotalTrend)) : (maximumCumulativeTrendValue / TotalTrend)));
		}
	}

	/// <summary>
	/// Counter for new modifier ids; it is saved and restored, so ids keep increasing after a load.
	/// </summary>
	private int nextModifierId;

	/// <summary>
	/// Distinct names in first-seen order, used to walk the per-name data. Names are never removed,
	/// so a name's data is still reset and summed after all its modifiers are gone.
	/// </summary>
	private List<StaticString> modifierNames = new List<StaticString>();

	private List<DiplomaticRelationScoreModifier> modifiers = new List<DiplomaticRelationScoreModifier>();

	private Dictionary<StaticString, ModifiersData> mofifiersDataByModifiersName = new Dictionary<StaticString, ModifiersData>();

	public float MaximumScore
	{
		get;
		private set;
	}

	public float MinimumScore
	{
		get;
		private set;
	}

	public IEnumerable<ModifiersData> MofifiersDatas
	{
		get
		{
			return mofifiersDataByModifiersName.Values;
		}
	}

	public float Trend
	{
		get;
		protected set;
	}

	public float Value
	{
		get;
		protected set;
	}

	public DiplomaticRelationScore(float minimumScore = -100f, float maximumScore = 100f)
	{
		MinimumScore = minimumScore;
		MaximumScore = maximumScore;
		Trend = 0f;
		Value = 0f;
	}

	/// <summary>
	/// The modifier count comes from the wrapper element's Count attribute, read before entering
	/// it. Each modifier's name and ModifiersData are registered as in AddModifier, and
	/// RefreshScore recomputes the totals, which are not saved.
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
		nextModifierId = reader.ReadElementString<int>("NextModifierId");
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("RelationScoreModifiers");
		for (int i = 0; i < count; i++)
		{
			DiplomaticRelationScoreModifier modifier = reader.ReadElementSerializable<DiplomaticRelationScoreModifier>();
			StaticString name = modifier.Definition.Name;
			modifiers.Add(modifier);
			if (!modifierNames.Contains(name))
			{
				modifierNames.Add(name);
			}
			if (!mofifiersDataByModifiersName.ContainsKey(name))
			{
				mofifiersDataByModifiersName.Add(name, new ModifiersData(modifier.Definition));
			}
		}
		reader.ReadEndElement("RelationScoreModifiers");
		RefreshScore();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString("NextModifierId", nextModifierId);
		writer.WriteStartElement("RelationScoreModifiers");
		writer.WriteAttributeString("Count", modifiers.Count);
		for (int i = 0; i < modifiers.Count; i++)
		{
			IXmlSerializable value = modifiers[i];
			writer.WriteElementSerializable<IXmlSerializable>(ref value);
		}
		writer.WriteEndElement();
	}

	public int AddModifier(DiplomaticRelationScoreModifierDefinition definition, float multiplier = 1f)
	{
		if (definition == null)
		{
			throw new ArgumentNullException("definition");
		}
		// A zero or negative multiplier is rejected before any name is registered.
		if (multiplier <= 0f)
		{
			throw new ArgumentOutOfRangeException("multiplier");
		}
		if (!modifierNames.Contains(definition.Name))
		{
			modifierNames.Add(definition.Name);
		}
		if (!mofifiersDataByModifiersName.ContainsKey(definition.Name))
		{
			mofifiersDataByModifiersName.Add(definition.Name, new ModifiersData(definition));
		}
		// The modifier is built with the current counter, and the counter advances only after the
		// refresh.
		DiplomaticRelationScoreModifier modifier = new DiplomaticRelationScoreModifier(definition, nextModifierId, multiplier);
		modifiers.Add(modifier);
		RefreshScore();
		nextModifierId++;
		return modifier.Id;
	}

	public int CountModifiers(Func<DiplomaticRelationScoreModifier, bool> predicate)
	{
		if (predicate == null)
		{
			return modifiers.Count;
		}
		return modifiers.Count(predicate);
	}

	/// <summary>
	/// Runs in three passes. First it clears the trend totals. Then it drops finished modifiers
	/// while summing the theoretical trends of the remaining ones. Last, it advances each survivor
	/// with its name's trend ratio, and RefreshScore rebuilds the totals from the updated
	/// modifiers.
	/// </summary>
	public void EndTurnUpdate()
	{
		for (int i = 0; i < modifierNames.Count; i++)
		{
			StaticString key = modifierNames[i];
			ModifiersData modifiersData = mofifiersDataByModifiersName[key];
			modifiersData.TotalTrend = 0f;
		}
		// Walking backwards keeps unvisited indices valid after RemoveAt.
		for (int index = modifiers.Count - 1; index >= 0; index--)
		{
			DiplomaticRelationScoreModifier modifier = modifiers[index];
			if (modifier.IsFinished)
			{
				modifiers.RemoveAt(index);
				continue;
			}
			ModifiersData modifiersData = mofifiersDataByModifiersName[modifier.Definition.Name];
			modifiersData.TotalTrend += modifier.ComputeTheoricalTrend();
		}
		for (int j = 0; j < modifiers.Count; j++)
		{
			DiplomaticRelationScoreModifier modifier = modifiers[j];
			ModifiersData modifiersData = mofifiersDataByModifiersName[modifier.Definition.Name];
			float trendRatio = modifiersData.ComputeTrendRatio();
			modifier.EndTurnUpdate(trendRatio);
		}
		RefreshScore();
	}

	public DiplomaticRelationScoreModifier GetModifier(int modifierId)
	{
		return modifiers.Find((DiplomaticRelationScoreModifier modifier) => modifier.Id == modifierId);
	}

	public IEnumerable<DiplomaticRelationScoreModifier> GetModifiers(Predicate<DiplomaticRelationScoreModifier> match)
	{
		return modifiers.FindAll(match);
	}

	/// <summary>
	/// Sums the clamped per-name totals from the last RefreshScore whose category matches; an
	/// unmatched category gives 0.
	/// </summary>
	public float GetScoreByCategory(StaticString categoryName)
	{
		if (StaticString.IsNullOrEmpty(categoryName))
		{
			throw new ArgumentNullException("categoryName");
		}
		float score = 0f;
		for (int i = 0; i < modifierNames.Count; i++)
		{
			StaticString key = modifierNames[i];
			ModifiersData modifiersData = mofifiersDataByModifiersName[key];
			if (modifiersData.Definition.Category == categoryName)
			{
				score += modifiersData.TotalValue;
			}
		}
		return score;
	}

	public float GetScoreByName(StaticString modifierName)
	{
		if (StaticString.IsNullOrEmpty(modifierName))
		{
			throw new ArgumentNullException("modifierName");
		}
		if (!mofifiersDataByModifiersName.ContainsKey(modifierName))
		{
			return 0f;
		}
		return mofifiersDataByModifiersName[modifierName].TotalValue;
	}

	/// <summary>
	/// Runs in two phases. First, theoretical trends are summed per name to get each trend ratio,
	/// and each modifier refreshes its trend with it. Then the totals are rebuilt from the
	/// refreshed Trend and Value. Example: cumulative maximum 50 with values 30 and 40 totals 70,
	/// clamped to 50; another name at -20 makes Value 30.
	/// </summary>
	public void RefreshScore()
	{
		ResetAllModifersData();
		for (int index = modifiers.Count - 1; index >= 0; index--)
		{
			DiplomaticRelationScoreModifier modifier = modifiers[index];
			ModifiersData modifiersData = mofifiersDataByModifiersName[modifier.Definition.Name];
			modifiersData.TotalTrend += modifier.ComputeTheoricalTrend();
		}
		for (int i = 0; i < modifiers.Count; i++)
		{
			DiplomaticRelationScoreModifier modifier = modifiers[i];
			ModifiersData modifiersData = mofifiersDataByModifiersName[modifier.Definition.Name];
			float trendRatio = modifiersData.ComputeTrendRatio();
			modifier.RefreshTrend(trendRatio);
		}
		ResetAllModifersData();
		for (int j = 0; j < modifiers.Count; j++)
		{
			DiplomaticRelationScoreModifier modifier = modifiers[j];
			ModifiersData modifiersData = mofifiersDataByModifiersName[modifier.Definition.Name];
			modifiersData.TotalTrend += modifier.Trend;
			modifiersData.TotalValue += modifier.Value;
		}
		Value = 0f;
		Trend = 0f;
		for (int k = 0; k < modifierNames.Count; k++)
		{
			StaticString key = modifierNames[k];
			ModifiersData modifiersData = mofifiersDataByModifiersName[key];
			modifiersData.TotalValue = Mathf.Clamp(modifiersData.TotalValue, modifiersData.Definition.MinimumCumulativeValue, modifiersData.Definition.MaximumCumulativeValue);
			Trend += modifiersData.TotalTrend;
			Value += modifiersData.TotalValue;
		}
		Value = Mathf.Clamp(Value, MinimumScore, MaximumScore);
	}

	public int RemoveModifiers(Predicate<DiplomaticRelationScoreModifier> match)
	{
		int removedCount = modifiers.RemoveAll(match);
		if (removedCount > 0)
		{
			RefreshScore();
		}
		return removedCount;
	}

	private void ResetAllModifersData()
	{
		for (int i = 0; i < modifierNames.Count; i++)
		{
			StaticString key = modifierNames[i];
			ModifiersData modifiersData = mofifiersDataByModifiersName[key];
			modifiersData.TotalTrend = 0f;
			modifiersData.TotalValue = 0f;
		}
	}
}
