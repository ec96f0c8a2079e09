/*
 * Holds an AI empire's current strategic plan and answers lookups against that plan's definition.
 * Initialize creates four plans, initializes each from the AIStrategicPlanDefinition database by
 * name, and registers them with a finite state machine whose current state is the current plan.
 * PostStateChange changes the plan, and every CreateLocalNeeds pass updates the machine. Scoring
 * and modifier groups are found by name in the plan's definition; mission balancing uses
 * per-category counts set through SetCommanderMissionCount and SetSumOfCommanderMissionCount. The
 * current plan's type name and state are saved to XML and restored by reflection.
 */
using System;                                                                                                                   // Line: 1
using System.Collections;                                                                                                       // Line: 2
using System.Collections.Generic;                                                                                               // Line: 3
using Cyrotor;                                                                                                                // Line: 5
using Cyrotor.Unity.Framework;                                                                                                // Line: 6
using Cyrotor.Unity.Simulation;                                                                                               // Line: 7
using Cyrotor.Xml;                                                                                                            // Line: 8
using Cyrotor.Xml.Serialization;                                                                                              // Line: 9

public class AILayer_Strategy : AILayer, IXmlSerializable                                                                       // Line: 11
{                                                                                                                               // Line: 12
	/// <summary>
	/// Name of the scoring group whose entries give each commander category its target share of
	/// missions, read by GetCommanderMissionBalance.
	/// </summary>
	public static StaticString CommanderCategoryBalancing = "MissionBalancing";                                             // Line: 13

	/// <summary>
	/// Name of the scoring group read by IsCommanderDisable, where a value of -1 for a category
	/// disables it.
	/// </summary>
	public static StaticString CommanderCategoryScoring = "Category";                                                       // Line: 19

	public static StaticString ColonizationParameterModifier = "Colonization";                                              // Line: 25

	public static StaticString DefaultAgentModifier = "Default";                                                            // Line: 31

	public static StaticString EconomyScoring = "Economy";                                                                  // Line: 37

	public static StaticString ResearchParameterModifier = "Research";                                                      // Line: 43

	public static StaticString EmpirePlanParameterModifier = "EmpirePlan";                                                  // Line: 49

	/// <summary>
	/// Source of plan definitions; each plan is initialized with the entry whose key is the plan's
	/// Name.
	/// </summary>
	private IDatabase<AIStrategicPlanDefinition> aiStrategicPlanDatabase;                                                   // Line: 55

	/// <summary>
	/// Mission count per commander category, keyed by the category enum's name as a StaticString;
	/// created in Initialize, seeded with zeros for categories 0 through 9 in Load, and overwritten
	/// through SetCommanderMissionCount.
	/// </summary>
	private Dictionary<StaticString, int> currentCommanderMissionCountByCategory;                                           // Line: 57

	/// <summary>
	/// Denominator for a category's current share; values of zero or less are treated as 1.
	/// </summary>
	private int currentSumOfCommanderMissionCount;                                                                          // Line: 59

	/// <summary>
	/// Its current state is the active AIStrategicPlan; every plan is registered here, and this
	/// class follows posted state changes with Update calls.
	/// </summary>
	private FiniteStateMachine finiteStateMachine = new FiniteStateMachine();                                               // Line: 61

	/// <summary>
	/// Owns the four plan instances created in Initialize; Release releases each one and clears the
	/// list.
	/// </summary>
	private List<AIStrategicPlan> plans = new List<AIStrategicPlan>();                                                      // Line: 63

	public override void ReadXml(XmlReader reader)                                                                          // Line: 65
	{                                                                                                                       // Line: 66
		// The attribute is read before base.ReadXml, which reads the rest of this layer's data; it
		// names the type of the plan that was current when saved.
		string typeName = reader.GetAttribute("AssemblyQualifiedName");                                                 // Line: 67
		base.ReadXml(reader);                                                                                           // Line: 68
		// With no type name, the saved plan element is skipped and the state machine keeps
		// whatever initial states Initialize registered.
		if (!string.IsNullOrEmpty(typeName))                                                                            // Line: 69
		{                                                                                                               // Line: 70
			try                                                                                                     // Line: 71
			{                                                                                                       // Line: 72
				// Type.GetType resolves the saved name; any exception from resolution,
				// construction, initialization or reading lands in the catch below, which skips
				// the element.
				Type type = Type.GetType(typeName);                                                            // Line: 73
				// The plan is built by reflection, so its type needs a public parameterless
				// constructor and must derive from AIStrategicPlan.
				AIStrategicPlan plan = (AIStrategicPlan)Activator.CreateInstance(type);                         // Line: 74
				// Initialized like the plans in Initialize, with its definition looked up by
				// plan.Name, before ReadXml restores its saved state.
				plan.Initialize(this, this.AIEntity as AIEntity_Empire, this.aiStrategicPlanDatabase.GetValue(plan.Name)); // Line: 75
				plan.ReadXml(reader);                                                                           // Line: 76
				// The restored plan is registered under its type and then as the initial state,
				// the type that Load switches to when InitialStateType is set.
				this.finiteStateMachine.RegisterState(type, null);                                              // Line: 77
				this.finiteStateMachine.RegisterInitialState(type, plan);                                       // Line: 78
				// Closes the plan's element only on success; after an exception, Skip consumes it
				// instead.
				reader.ReadEndElement();                                                                        // Line: 79
			}                                                                                                       // Line: 80
			catch                                                                                                   // Line: 81
			{                                                                                                       // Line: 82
				reader.Skip();                                                                                  // Line: 83
			}                                                                                                       // Line: 84
		}                                                                                                               // Line: 85
		else                                                                                                            // Line: 86
		{                                                                                                               // Line: 87
			reader.Skip();                                                                                          // Line: 88
		}                                                                                                               // Line: 89
	}                                                                                                                       // Line: 90

	public override void WriteXml(XmlWriter writer)                                                                         // Line: 92
	{                                                                                                                       // Line: 93
		// Writes the short Type.Name of the current plan; CurrentState must be non-null when
		// saving, since GetType on null throws NullReferenceException.
		string value = this.finiteStateMachine.CurrentState.GetType().Name;                                             // Line: 94
		writer.WriteAttributeString("AssemblyQualifiedName", value);                                                    // Line: 95
		base.WriteXml(writer);                                                                                          // Line: 96
		// The current plan writes its own state as a child element after the base data, the same
		// order in which ReadXml reads it back.
		IXmlSerializable member = this.finiteStateMachine.CurrentState as IXmlSerializable;                             // Line: 97
		writer.WriteElementSerializable<IXmlSerializable>(ref member);                                                  // Line: 98
	}                                                                                                                       // Line: 99

	public void SetCommanderMissionCount(AICommanderMissionDefinition.AICommanderCategory commanderCategory, int count)    // Line: 102
	{                                                                                                                       // Line: 103
		// Categories are keyed by their enum name, the same conversion used by the balance and
		// disable lookups.
		StaticString key = (StaticString)commanderCategory.ToString();                                                  // Line: 104
		// The indexer adds a missing key or overwrites an existing one, so this works even for a
		// category Load has not seeded.
		this.currentCommanderMissionCountByCategory[key] = count;                                                       // Line: 105
	}                                                                                                                       // Line: 106

	public void SetSumOfCommanderMissionCount(int count)                                                                    // Line: 108
	{                                                                                                                       // Line: 109
		// The total is stored as given; it is not derived from the per-category counts.
		this.currentSumOfCommanderMissionCount = count;                                                                 // Line: 110
	}                                                                                                                       // Line: 111

	/// <summary>
	/// Returns 1 when the category's target share in the balancing group exceeds its current share
	/// of missions by at least one ninth, and 0 otherwise.
	/// </summary>
	public int GetCommanderMissionBalance(AICommanderMissionDefinition.AICommanderCategory commanderCategory)               // Line: 113
	{                                                                                                                       // Line: 114
		AIScoring[] scoringByName = this.GetScoringByName(AILayer_Strategy.CommanderCategoryBalancing);                 // Line: 115
		if (scoringByName != null)                                                                                      // Line: 116
		{                                                                                                               // Line: 117
			StaticString staticString = (StaticString)commanderCategory.ToString();                                 // Line: 118
			int missionCount = 0;                                                                                   // Line: 119
			// A category absent from the dictionary yields 0 without looking at the scores.
			if (this.currentCommanderMissionCountByCategory.TryGetValue(staticString, out missionCount))            // Line: 120
			{                                                                                                       // Line: 121
				float currentShare = 0f;                                                                        // Line: 122
				// Guards the division: with a total of 0 or less the divisor is 1, so the share
				// equals the raw count.
				float totalCount = (float)((this.currentSumOfCommanderMissionCount <= 0) ? 1 : this.currentSumOfCommanderMissionCount); // Line: 123
				// Example: 2 missions out of a total of 10 gives a current share of 0.2.
				currentShare = (float)missionCount / totalCount;                                                // Line: 124
				// Scale applied to the shortfall before truncating to int.
				int scale = 9;                                                                                  // Line: 125
				for (int i = 0; i < scoringByName.Length; i++)                                                  // Line: 126
				{                                                                                               // Line: 127
					// The first scoring entry whose Name matches the category decides the result;
					// later duplicates are ignored.
					if ((StaticString)scoringByName[i].Name == staticString)                                // Line: 128
					{                                                                                       // Line: 129
						float value = scoringByName[i].Value;                                           // Line: 130
						// A target of exactly 0 returns 0 before any arithmetic.
						if (value == 0f)                                                                // Line: 131
						{                                                                               // Line: 132
							return 0;                                                               // Line: 133
						}                                                                               // Line: 134
						// Negative targets, such as -1, give a shortfall of 0 and so a balance of
						// 0.
						float shortfall = Math.Max(0f, value - currentShare);                           // Line: 136
						// Worked example: target 0.5 with share 0.2 gives shortfall 0.3, and 0.3 *
						// 9 = 2.7 truncates to 2, which Math.Min caps at 1; target 0.3 with share
						// 0.2 gives 0.1 * 9 = 0.9, which truncates to 0.
						int balance = Math.Min(1, (int)(shortfall * (float)scale));                     // Line: 137
						return balance;                                                                 // Line: 138
					}                                                                                       // Line: 139
				}                                                                                               // Line: 140
			}                                                                                                       // Line: 141
		}                                                                                                               // Line: 142
		// Reached when the balancing group is missing, the category has no count, or no scoring
		// entry names the category.
		return 0;                                                                                                       // Line: 143
	}                                                                                                                       // Line: 144

	/// <summary>
	/// Disabled is the default: a missing Category scoring group, or a category with no entry,
	/// returns true, and a listed category is disabled only when its value is exactly -1.
	/// </summary>
	public bool IsCommanderDisable(AICommanderMissionDefinition.AICommanderCategory commanderCategory)                      // Line: 146
	{                                                                                                                       // Line: 147
		AIScoring[] scoringByName = this.GetScoringByName(AILayer_Strategy.CommanderCategoryScoring);                   // Line: 148
		if (scoringByName != null)                                                                                      // Line: 149
		{                                                                                                               // Line: 150
			StaticString b = (StaticString)commanderCategory.ToString();                                            // Line: 151
			for (int i = 0; i < scoringByName.Length; i++)                                                          // Line: 152
			{                                                                                                       // Line: 153
				if ((StaticString)scoringByName[i].Name == b)                                                   // Line: 154
				{                                                                                               // Line: 155
					// Any value other than -1, including 0, leaves the category enabled.
					return scoringByName[i].Value == -1f;                                                   // Line: 156
				}                                                                                               // Line: 157
			}                                                                                                       // Line: 158
		}                                                                                                               // Line: 159
		return true;                                                                                                    // Line: 160
	}                                                                                                                       // Line: 161

	public AIParameter.AIModifier[] GetParameterModiferByName(StaticString name)                                            // Line: 163
	{                                                                                                                       // Line: 164
		// Requires a current plan; with none, currentStrategicPlan is null and reading its
		// Definition throws NullReferenceException, and the same holds for the two lookups below.
		AIStrategicPlan currentStrategicPlan = this.GetCurrentStrategicPlan();                                          // Line: 165
		for (int i = 0; i < currentStrategicPlan.Definition.ParameterModifierGroups.Length; i++)                        // Line: 166
		{                                                                                                               // Line: 167
			// The first group with this name wins; null is returned when no group matches.
			if (currentStrategicPlan.Definition.ParameterModifierGroups[i].Name == name)                            // Line: 168
			{                                                                                                       // Line: 169
				return currentStrategicPlan.Definition.ParameterModifierGroups[i].ParameterModifiers;          // Line: 170
			}                                                                                                       // Line: 171
		}                                                                                                               // Line: 172
		return null;                                                                                                    // Line: 173
	}                                                                                                                       // Line: 174

	public AgentModifier[] GetAgentModifierByName(StaticString name)                                                        // Line: 176
	{                                                                                                                       // Line: 177
		AIStrategicPlan currentStrategicPlan = this.GetCurrentStrategicPlan();                                          // Line: 178
		// Same linear search as GetParameterModiferByName, but over the agent-modifier groups.
		for (int i = 0; i < currentStrategicPlan.Definition.AgentModifierGroups.Length; i++)                            // Line: 179
		{                                                                                                               // Line: 180
			if (currentStrategicPlan.Definition.AgentModifierGroups[i].Name == name)                                // Line: 181
			{                                                                                                       // Line: 182
				return currentStrategicPlan.Definition.AgentModifierGroups[i].AgentModifiers;                   // Line: 183
			}                                                                                                       // Line: 184
		}                                                                                                               // Line: 185
		return null;                                                                                                    // Line: 186
	}                                                                                                                       // Line: 187

	public AIScoring[] GetScoringByName(StaticString name)                                                                  // Line: 189
	{                                                                                                                       // Line: 190
		// Linear search over the current plan's scoring groups; GetCommanderMissionBalance,
		// IsCommanderDisable and GetScore all go through here.
		AIStrategicPlan currentStrategicPlan = this.GetCurrentStrategicPlan();                                          // Line: 191
		for (int i = 0; i < currentStrategicPlan.Definition.ScoringGroups.Length; i++)                                  // Line: 192
		{                                                                                                               // Line: 193
			if (currentStrategicPlan.Definition.ScoringGroups[i].Name == name)                                      // Line: 194
			{                                                                                                       // Line: 195
				return currentStrategicPlan.Definition.ScoringGroups[i].AIScorings;                             // Line: 196
			}                                                                                                       // Line: 197
		}                                                                                                               // Line: 198
		return null;                                                                                                    // Line: 199
	}                                                                                                                       // Line: 200

	public float GetScore(StaticString scoringGroupName, StaticString elementName)                                          // Line: 202
	{                                                                                                                       // Line: 203
		// A missing group and a missing element both give 0, so callers cannot tell them apart
		// from an explicit score of 0.
		AIScoring[] scoringByName = this.GetScoringByName(scoringGroupName);                                            // Line: 204
		if (scoringByName != null)                                                                                      // Line: 205
		{                                                                                                               // Line: 206
			for (int i = 0; i < scoringByName.Length; i++)                                                          // Line: 207
			{                                                                                                       // Line: 208
				if ((StaticString)scoringByName[i].Name == elementName)                                         // Line: 209
				{                                                                                               // Line: 210
					return scoringByName[i].Value;                                                          // Line: 211
				}                                                                                               // Line: 212
			}                                                                                                       // Line: 213
		}                                                                                                               // Line: 214
		return 0f;                                                                                                      // Line: 215
	}                                                                                                                       // Line: 216

	public AIStrategicPlan GetCurrentStrategicPlan()                                                                        // Line: 218
	{                                                                                                                       // Line: 219
		// The as cast gives null when there is no current state or when the state is not an
		// AIStrategicPlan.
		return this.finiteStateMachine.CurrentState as AIStrategicPlan;                                                 // Line: 220
	}                                                                                                                       // Line: 221

	public override IEnumerator Initialize(AIEntity aiEntity)                                                               // Line: 223
	{                                                                                                                       // Line: 224
		// Base initialization is yielded before this layer sets up its own state.
		yield return base.Initialize(aiEntity);
		// Created here but filled in Load, so the counts stay empty between these two steps.
		this.currentCommanderMissionCountByCategory = new Dictionary<StaticString, int>();
		// Hooks this layer into the entity's CreateLocalNeeds and ExecuteNeeds passes; the passes
		// are named by AIEntity.Passes enum names and the registrations by fixed strings.
		this.AIEntity.RegisterPass((StaticString)global::AIEntity.Passes.CreateLocalNeeds.ToString(), (StaticString)"AILayer_Strategy_CreateLocalNeedsPass", this.CreateLocalNeeds, new StaticString[0]);
		this.AIEntity.RegisterPass((StaticString)global::AIEntity.Passes.ExecuteNeeds.ToString(), (StaticString)"AILayer_Strategy_ExecuteNeedsPass", this.ExecuteNeeds, new StaticString[0]);
		// The as cast gives null if the entity is not an AIEntity_Empire, and that value is passed
		// to every plan.
		AIEntity_Empire aiEmpire = this.AIEntity as AIEntity_Empire;
		this.aiStrategicPlanDatabase = Databases.GetDatabase<AIStrategicPlanDefinition>(false);
		// Four plans are built in this fixed order, and each is registered as an initial state
		// below; which one becomes current is up to FiniteStateMachine.
		this.plans.Add(new AIStrategicPlan_Start());
		this.plans.Add(new AIStrategicPlan_Conflict());
		this.plans.Add(new AIStrategicPlan_Expand());
		this.plans.Add(new AIStrategicPlan_Enhance());
		for (int i = 0; i < this.plans.Count; i++)
		{
			// Each plan gets this layer, the empire entity and the database entry keyed by its
			// Name.
			this.plans[i].Initialize(this, aiEmpire, this.aiStrategicPlanDatabase.GetValue(this.plans[i].Name));
			this.finiteStateMachine.RegisterInitialState(this.plans[i]);
		}
	}                                                                                                                       // Line: 242

	public override IEnumerator Load()                                                                                      // Line: 244
	{                                                                                                                       // Line: 245
		yield return base.Load();
		// Seeds a zero count for each AICommanderCategory value cast from 0 through 9;
		// Dictionary.Add throws ArgumentException if a key is already present.
		for (int i = 0; i < 10; i++)
		{
			AICommanderMissionDefinition.AICommanderCategory category = (AICommanderMissionDefinition.AICommanderCategory)i;
			this.currentCommanderMissionCountByCategory.Add((StaticString)category.ToString(), 0);
		}
		// When an initial state type is known, a change to it is posted, and the Update that
		// follows runs the state machine right away.
		if (this.finiteStateMachine.InitialStateType != null)
		{
			this.finiteStateMachine.PostStateChange(this.finiteStateMachine.InitialStateType, new object[0]);
		}
		this.finiteStateMachine.Update();
	}                                                                                                                       // Line: 276

	public void PostStateChange(Type type, params object[] parameters)                                                      // Line: 278
	{                                                                                                                       // Line: 279
		// Posting and then updating in one call gives the state machine the requested plan without
		// waiting for the next CreateLocalNeeds pass.
		this.finiteStateMachine.PostStateChange(type, parameters);                                                      // Line: 280
		this.finiteStateMachine.Update();                                                                               // Line: 281
	}                                                                                                                       // Line: 282

	public override void Release()                                                                                          // Line: 284
	{                                                                                                                       // Line: 285
		base.Release();                                                                                                 // Line: 286
		// The dictionary is cleared and dropped, so calls that read or write counts throw until
		// Initialize runs again.
		this.currentCommanderMissionCountByCategory.Clear();                                                            // Line: 287
		this.currentCommanderMissionCountByCategory = null;                                                             // Line: 288
		this.aiStrategicPlanDatabase = null;                                                                            // Line: 289
		for (int i = 0; i < this.plans.Count; i++)                                                                      // Line: 290
		{                                                                                                               // Line: 291
			// Each plan is released before the list and the state machine are cleared.
			this.plans[i].Release();                                                                                // Line: 292
		}                                                                                                               // Line: 293
		this.plans.Clear();                                                                                             // Line: 294
		this.finiteStateMachine.Clear();                                                                                // Line: 295
	}                                                                                                                       // Line: 296

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)                                       // Line: 298
	{                                                                                                                       // Line: 299
		base.CreateLocalNeeds(context, pass);                                                                           // Line: 300
		// The state machine is updated once per CreateLocalNeeds pass, after the base layer's own
		// work.
		this.finiteStateMachine.Update();                                                                               // Line: 301
	}                                                                                                                       // Line: 302

	protected override void ExecuteNeeds(StaticString context, StaticString pass)                                           // Line: 304
	{                                                                                                                       // Line: 305
		// Adds nothing to the base pass; the registration in Initialize still routes the
		// ExecuteNeeds pass here.
		base.ExecuteNeeds(context, pass);                                                                               // Line: 306
	}                                                                                                                       // Line: 307
}                                                                                                                               // Line: 308
