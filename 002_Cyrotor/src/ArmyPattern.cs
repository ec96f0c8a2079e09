using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class ArmyPattern : IXmlSerializable
{
	public bool IsSpecificUnitPattern { get; set; }

	public float Power { get; set; }

	public int AvailabilityTime { get; set; }

	public int MaximumUnitSlot { get; set; }

	public List<UnitPattern> PreferedUnitPatternList { get; set; }

	public List<UnitPattern> UnitPatternList { get; set; }

	public float FullfillementLimit { get; set; }

	public ArmyPattern()
	{
		// New patterns default to full fulfilment, an availability time of 5, and a single unit
		// slot.
		FullfillementLimit = 1f;
		AvailabilityTime = 5;
		Power = 0f;
		IsSpecificUnitPattern = false;
		FullfillementLimit = 1f;
		PreferedUnitPatternList = new List<UnitPattern>();
		UnitPatternList = new List<UnitPattern>();
		MaximumUnitSlot = 1;
	}

	public void ReadXml(XmlReader reader)
	{
		// Every attribute must be read before ReadStartElement below, because once the reader
		// moves into the content the ArmyPattern element's attributes can no longer be reached.
		int num = reader.ReadVersionAttribute();
		Power = reader.GetAttribute<float>("Power");
		AvailabilityTime = reader.GetAttribute<int>("AvailabilityTime");
		IsSpecificUnitPattern = reader.GetAttribute<bool>("IsSpecificUnitPattern");
		MaximumUnitSlot = reader.GetAttribute<int>("MaximumUnitSlot");
		reader.ReadStartElement();
		// Count sits on the UnitPatterns element itself, so it is read while that element is still
		// current and before stepping into it.
		int attribute = reader.GetAttribute<int>("Count");
		if (attribute > 0)
		{
			reader.ReadStartElement("UnitPatterns");
			for (int i = 0; i < attribute; i++)
			{
				UnitPattern obj = new UnitPattern();
				UnitPatternList.Add(obj);
				reader.ReadElementSerializable(ref obj);
			}
			reader.ReadEndElement();
		}
		else
		{
			// When Count is zero or absent, Skip consumes the whole UnitPatterns element so the
			// reader lands on the next sibling.
			reader.Skip();
		}
		// Saves below version 2 have no PreferedUnitPatterns element; its list keeps the empty
		// default.
		if (num < 2)
		{
			return;
		}
		int attribute2 = reader.GetAttribute<int>("Count");
		if (attribute2 > 0)
		{
			reader.ReadStartElement("PreferedUnitPatterns");
			for (int j = 0; j < attribute2; j++)
			{
				UnitPattern obj2 = new UnitPattern();
				PreferedUnitPatternList.Add(obj2);
				reader.ReadElementSerializable(ref obj2);
			}
			reader.ReadEndElement();
		}
		else
		{
			reader.Skip();
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		// The write order of elements must match ReadXml: UnitPatterns first, then
		// PreferedUnitPatterns.
		int num = writer.WriteVersionAttribute(2);
		writer.WriteAttributeString("Power", Power);
		writer.WriteAttributeString("AvailabilityTime", AvailabilityTime);
		writer.WriteAttributeString("MaximumUnitSlot", MaximumUnitSlot);
		writer.WriteAttributeString("IsSpecificUnitPattern", IsSpecificUnitPattern);
		writer.WriteStartElement("UnitPatterns");
		writer.WriteAttributeString("Count", UnitPatternList.Count);
		for (int i = 0; i < UnitPatternList.Count; i++)
		{
			IXmlSerializable value = UnitPatternList[i];
			writer.WriteElementSerializable(ref value);
		}
		writer.WriteEndElement();
		if (num >= 2)
		{
			writer.WriteStartElement("PreferedUnitPatterns");
			writer.WriteAttributeString("Count", PreferedUnitPatternList.Count);
			for (int j = 0; j < PreferedUnitPatternList.Count; j++)
			{
				IXmlSerializable value2 = PreferedUnitPatternList[j];
				writer.WriteElementSerializable(ref value2);
			}
			writer.WriteEndElement();
		}
	}

	public void Reset()
	{
		// Specific patterns keep their slots but lose their unit binding. Patterns with no Ability
		// are dropped, and only the first MaximumUnitSlot entries are kept: with 5 entries and
		// MaximumUnitSlot 2, two remain.
		if (IsSpecificUnitPattern)
		{
			UnitPatternList.RemoveAll((UnitPattern match) => match.Ability == StaticString.Empty);
			for (int i = 0; i < UnitPatternList.Count; i++)
			{
				UnitPatternList[i].UnitDesignModel = 0u;
				UnitPatternList[i].UnitData = null;
				if (i >= MaximumUnitSlot)
				{
					UnitPatternList.RemoveAt(i);
					// Stepping back after RemoveAt keeps the index on the element that has just
					// shifted into this position.
					i--;
				}
			}
		}
		else
		{
			// Non-specific patterns are emptied entirely.
			UnitPatternList?.Clear();
		}
	}

	/// <summary>
	/// The lists are set to null after clearing, so any later call that indexes them throws. Reset
	/// tolerates this only in its non-specific branch.
	/// </summary>
	public void Release()
	{
		if (UnitPatternList != null)
		{
			UnitPatternList.Clear();
		}
		UnitPatternList = null;
		if (PreferedUnitPatternList != null)
		{
			PreferedUnitPatternList.Clear();
		}
		PreferedUnitPatternList = null;
	}
}
public class UnitPattern : IXmlSerializable
{
	public float CurrentCompliance { get; set; }

	public AIData_Unit UnitData { get; set; }

	public uint UnitDesignModel { get; set; }

	public StaticString Ability { get; set; }

	public StaticString Class { get; set; }

	public UnitPattern()
	{
		Ability = StaticString.Empty;
		Class = StaticString.Empty;
	}

	public void ReadXml(XmlReader reader)
	{
		int num = reader.ReadVersionAttribute();
		Ability = (StaticString)reader.GetAttribute("Ability");
		// Class is written only from version 2 on, so older saves keep the empty default.
		if (num >= 2)
		{
			Class = (StaticString)reader.GetAttribute("Class");
		}
		// A save written with no bound unit holds 0 here. An invalid GUID, or one with no AI data
		// in the repository, leaves UnitData null.
		GameEntityGUID gameEntityGUID = (GameEntityGUID)reader.GetAttribute<ulong>("UnitGuid");
		if (gameEntityGUID.IsValid && AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>().TryGetAIData<AIData_Unit>(gameEntityGUID, out var aIData))
		{
			UnitData = aIData;
		}
		UnitDesignModel = reader.GetAttribute<uint>("UnitDesignModel");
		// The element has no children, so this consumes it and moves the reader past it.
		reader.ReadStartElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(2);
		writer.WriteAttributeString("Ability", Ability);
		writer.WriteAttributeString("Class", Class);
		// A missing unit is stored as GUID 0, which ReadXml then treats as unbound.
		if (UnitData == null || UnitData.Unit == null)
		{
			writer.WriteAttributeString("UnitGuid", 0uL);
		}
		else
		{
			writer.WriteAttributeString("UnitGuid", (ulong)UnitData.Unit.GUID);
		}
		writer.WriteAttributeString("UnitDesignModel", UnitDesignModel);
	}
}
public class WorldPositionScore
{
	public WorldPosition WorldPosition;

	public AIParameterDefinition[] Scores;

	public int DistrictNeighbourgNumber;

	public WorldPositionScore()
	{
		WorldPosition = global::WorldPosition.Invalid;
		Scores = null;
		DistrictNeighbourgNumber = 0;
	}

	public WorldPositionScore(WorldPosition center, StaticString[] fims)
	{
		WorldPosition = center;
		Scores = new AIParameterDefinition[fims.Length];
		for (int i = 0; i < Scores.Length; i++)
		{
			Scores[i] = new AIParameterDefinition();
			Scores[i].Name = fims[i];
			Scores[i].Value = 0f;
		}
		DistrictNeighbourgNumber = 0;
	}

	/// <summary>
	/// Each score entry is copied into a new object, so later changes to this copy leave the source
	/// unchanged. A clone whose Scores is null throws.
	/// </summary>
	public WorldPositionScore(WorldPositionScore clone)
	{
		WorldPosition = clone.WorldPosition;
		Scores = new AIParameterDefinition[clone.Scores.Length];
		for (int i = 0; i < Scores.Length; i++)
		{
			Scores[i] = new AIParameterDefinition();
			Scores[i].Name = clone.Scores[i].Name;
			Scores[i].Value = clone.Scores[i].Value;
		}
		DistrictNeighbourgNumber = clone.DistrictNeighbourgNumber;
	}

	/// <summary>
	/// Scores are summed index by index. Both instances must have the same length and order, as
	/// they do when built from the same fims array. A null slot is created and takes its name from
	/// the other score.
	/// </summary>
	public void Add(WorldPositionScore otherScore)
	{
		for (int i = 0; i < Scores.Length; i++)
		{
			if (Scores[i] == null)
			{
				Scores[i] = new AIParameterDefinition();
				Scores[i].Name = otherScore.Scores[i].Name;
			}
			Scores[i].Value += otherScore.Scores[i].Value;
		}
	}

	public override string ToString()
	{
		return WorldPosition.ToString();
	}
}
public class AIBelief_Army : AIBelief
{
	private const int PersitanceOfBeliefAboutArmy = 30;

	public WorldPosition WorldPosition { get; private set; }

	public float MilitaryPower { get; private set; }

	public AIBelief_Army()
	{
		// The parameterless constructor is used for loading and sets the same persistence as the
		// full constructor.
		base.persistance = 30;
		MilitaryPower = 0f;
	}

	public AIBelief_Army(int empireOwner, GameEntityGUID guid, int regionIndex, int empireIndex, WorldPosition position, float militaryPower)
		: base(guid, 30, empireOwner, regionIndex, empireIndex)
	{
		WorldPosition = position;
		MilitaryPower = militaryPower;
	}

	/// <summary>
	/// MilitaryPower is an attribute and must be read before base.ReadXml moves past the element's
	/// attributes. The order must mirror WriteXml.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		MilitaryPower = reader.GetAttribute<float>("MilitaryPower");
		base.ReadXml(reader);
		WorldPosition = reader.ReadElementSerializable<WorldPosition>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("MilitaryPower", MilitaryPower);
		base.WriteXml(writer);
		IXmlSerializable value = WorldPosition;
		writer.WriteElementSerializable(ref value);
	}
}
public class AIBelief_City : AIBelief
{
	private const int PersitanceOfBeliefAboutCity = 100;

	public int NumberOfBorough { get; private set; }

	public WorldPosition WorldPosition { get; private set; }

	public AIBelief_City()
	{
		base.persistance = 100;
		NumberOfBorough = 0;
	}

	public AIBelief_City(int empireOwner, GameEntityGUID guid, int regionIndex, int empireIndex, WorldPosition position, int numberOfBorough)
		: base(guid, 100, empireOwner, regionIndex, empireIndex)
	{
		WorldPosition = position;
		NumberOfBorough = numberOfBorough;
	}

	/// <summary>
	/// NumberOfBorough is an attribute and must be read before base.ReadXml advances. The order
	/// must mirror WriteXml.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		NumberOfBorough = reader.GetAttribute<int>("NumberOfBorough");
		base.ReadXml(reader);
		WorldPosition = reader.ReadElementSerializable<WorldPosition>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("NumberOfBorough", NumberOfBorough);
		base.WriteXml(writer);
		IXmlSerializable value = WorldPosition;
		writer.WriteElementSerializable(ref value);
	}
}
