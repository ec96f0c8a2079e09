/*
 * Picks a threat level for a minor empire from database entries. Each entry has a Gravity, army
 * and garrison settings, and a set of conditions. On every CreateLocalNeeds pass, the layer fills
 * a DefConContext from the region around the minor empire and takes the highest-gravity entry
 * whose conditions all hold. The current level only ever rises: a lower candidate leaves it
 * unchanged.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AIMinorEmpireDefCon : IDatatableElement
{
	#region XML Serialization
	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlAttribute]
	public int Gravity { get; set; }

	[XmlAttribute]
	public int RoamingArmySize { get; set; }

	[XmlIgnore]
	public int ArmyProductionCooldown { get; set; }


	/// <summary>
	/// "Infinity" in XML stands for int.MaxValue and is written back the same way; other values are
	/// parsed with the invariant culture.
	/// </summary>
	[XmlAttribute(AttributeName = "ArmyProductionCooldown")]
	public string XmlSerializableArmyProductionCooldown
	{
		get
		{
			if (this.ArmyProductionCooldown == int.MaxValue)
			{
				return "Infinity";
			}
			return this.ArmyProductionCooldown.ToString();
		}
		set
		{
			
			if (value == "Infinity")
			{
				this.ArmyProductionCooldown = int.MaxValue;
			}
			else
			{
				this.ArmyProductionCooldown = int.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}

	[XmlIgnore]
	public int GarrisonGrowthCooldown { get; set; }

	/// <summary>
	/// Uses the same "Infinity" mapping as ArmyProductionCooldown.
	/// </summary>
	[XmlAttribute(AttributeName = "GarrisonGrowthCooldown")]
	public string XmlSerializableGarrisonGrowthCooldown
	{
		get
		{
			if (this.GarrisonGrowthCooldown == int.MaxValue)
			{
				return "Infinity";
			}
			return this.GarrisonGrowthCooldown.ToString();
		}
		set
		{
			
			if (value == "Infinity")
			{
				this.GarrisonGrowthCooldown = int.MaxValue;
			}
			else
			{
				this.GarrisonGrowthCooldown = int.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}

	/// <summary>
	/// Each condition is read from either a SimpleCondition element or an InterpretedCondition
	/// element.
	/// </summary>
	[XmlElement(Type = typeof(SimpleCondition), ElementName = "SimpleCondition")]
	[XmlElement(Type = typeof(InterpretedCondition), ElementName = "InterpretedCondition")]
	public ICondition[] Conditions { get; set; }
	#endregion

	#region Method		
	/// <summary>
	/// All conditions must hold. An entry with no conditions, whether the array is null or empty,
	/// always matches.
	/// </summary>
	public bool Check(AILayer_Defcon.DefConContext context)
	{
		bool result = true;
		if (this.Conditions != null)
		{
			for (int i = 0; i < this.Conditions.Length; i++)
			{
				result &= this.Conditions[i].Check(context);

			}
		}
		return result;
	}
    #endregion
}
public class AILayer_Defcon : AILayer
{
	#region private fields
	
	/// <summary>
	/// Sorted by Gravity from highest to lowest in Initialize, so the last entry is always the
	/// lowest level.
	/// </summary>
	private List<AIMinorEmpireDefCon> threatConditions = new List<AIMinorEmpireDefCon>();		
	private AILayer_Defcon.DefConContext currentContext = default(AILayer_Defcon.DefConContext);

	#endregion

	#region properties
	public AIMinorEmpireDefCon CurrentThreatLevel {get; private set;}
	public AILayer_Defcon.DefConContext CurrentContext 
	{
		get 
		{
			return this.currentContext;
		}
	}

	public MinorEmpire MinorEmpire
	{
		get
		{
			return this.AIEntity.Empire as MinorEmpire;
		}
	}

	#endregion

	#region Constructor
	public AILayer_Defcon()
	{
	}
	#endregion

	#region AILayer Metho
	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);

		var defCons = Databases.GetDatabase<AIMinorEmpireDefCon>(false);
		this.threatConditions.AddRange(defCons);
		// An ascending sort followed by Reverse gives descending Gravity. For example, gravities
		// 1, 3, 2 become 3, 2, 1, and the starting level is the gravity-1 entry.
		this.threatConditions.Sort((AIMinorEmpireDefCon dc1, AIMinorEmpireDefCon dc2) => dc1.Gravity.CompareTo(dc2.Gravity));
		this.threatConditions.Reverse();
		this.CurrentThreatLevel = this.threatConditions[this.threatConditions.Count-1];
		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Defcon_CreateLocalNeedsPass", this.CreateLocalNeeds);

	}

	public override void Release()
	{
		base.Release();
		this.threatConditions.Clear();
		this.CurrentThreatLevel = null;

	}
	#endregion

	#region AILayer method
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		var worldAtlas = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		int colonizedNeighboursCount = 0;
		var neighboursRegions = new List<Region>();
		worldAtlas.ComputeNeighbourRegions(this.MinorEmpire.Region, out neighboursRegions);
		foreach( var neighbourRegion in neighboursRegions)
		{
			colonizedNeighboursCount += (worldAtlas.IsRegionColonizedBySomeone(neighbourRegion)?1:0);
		}
		var barbarianCouncil = this.MinorEmpire.GetAgency<BarbarianCouncil>();
		this.currentContext.NumberOfColonizedNeighbours = colonizedNeighboursCount;
		// For this context, a region counts as explored once anyone has explored 1% of it.
		this.currentContext.IsRegionExplored = worldAtlas.IsRegionExploredBySomeone(this.MinorEmpire.Region, 0.01f);
		this.currentContext.IsPlayerCityPresent = worldAtlas.IsRegionColonizedBySomeone(this.MinorEmpire.Region);
		this.currentContext.NumberOfDestroyedVillages = barbarianCouncil.NumberOfDestroyedVillages();
		// Army presence is always false in this context.
		this.currentContext.IsPlayerArmyPresent = false;	
		// Falls back to the lowest level when no entry matches. Because the scan runs from the
		// top, the first match is the most severe level that applies.
		AIMinorEmpireDefCon defConCandidate = this.threatConditions[this.threatConditions.Count-1];
		foreach ( var threatCondition in this.threatConditions)
		{

			if (threatCondition.Check(this.currentContext))
			{
				
				defConCandidate = threatCondition;
				break;
			}
		}
		// For example, with a current gravity of 2, a candidate of 1 keeps 2, while a candidate of
		// 3 replaces it.
		if(defConCandidate.Gravity > this.CurrentThreatLevel.Gravity)
		{
			this.CurrentThreatLevel = defConCandidate;
		}
	}
	#endregion


	#region Nested definition
	/// <summary>
	/// The threat level values that the other layers compare a level's Gravity with.
	/// </summary>
	public static class DefConFlags
	{
		public static class DefConGravity
		{
			/// <summary>
			/// The gravity of a level that calls for no action.
			/// </summary>
			public const int NONE = 0;
		}
	}

	/// <summary>
	/// Holds the inputs that the threat conditions are checked against; the two counts are stored
	/// as floats.
	/// </summary>
	public struct DefConContext
	{
		public float NumberOfColonizedNeighbours;
		public float NumberOfDestroyedVillages;
		public bool IsRegionExplored;
		public bool IsPlayerCityPresent;
		public bool IsPlayerArmyPresent;		
	}
	#endregion
}
