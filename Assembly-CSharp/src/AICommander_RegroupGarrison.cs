/*
 * Turns a RequestGarrisonMessage's unit list into one regroup mission per source garrison. Load
 * cancels every existing mission, then groups each listed unit by its current garrison into
 * unitsByGarrison. PopulateMission creates one mission per group and empties the map.
 * RefreshMission and Release mark the message ArmyAvailable and set the message ID to 0. Units and
 * RequestGarrisonMessageID are saved and restored through XML.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;


public class AICommander_RegroupGarrison : AICommander
{
	#region Fields

	private IAIDataRepositoryAIHelper aiDataRepository;

	/// <summary>
	/// Source garrison mapped to the GUIDs of the units it must release. It is filled in Load and
	/// emptied in PopulateMission and Release.
	/// </summary>
	private Dictionary<IGarrison, List<GameEntityGUID>> unitsByGarrison = new Dictionary<IGarrison, List<GameEntityGUID>>();

	#endregion

	#region Constructors and Destructors

	public AICommander_RegroupGarrison() : base(AICommanderMissionDefinition.AICommanderCategory.Regroup)
	{}
	
	public AICommander_RegroupGarrison(GameEntityGUID[] units, ulong requestId) : base(AICommanderMissionDefinition.AICommanderCategory.Regroup)
	{
		Units = units;
		RequestGarrisonMessageID = requestId;
	}
	
	#endregion

	#region Properties
	
	public GameEntityGUID[] Units { get; set; }
	
	public ulong RequestGarrisonMessageID { get; set; }

	#endregion

	#region AICommander_Generique Methods

	/// <summary>
	/// Reads the ID attribute before the base content, matching WriteXml. Count is read after
	/// base.ReadXml from the Units element that WriteXml emits. With a count of zero, that element
	/// is skipped instead of entered.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		RequestGarrisonMessageID = reader.GetAttribute<ulong>("RequestGarrisonMessageID");
		base.ReadXml(reader);

		int unitCount = reader.GetAttribute<int>("Count");

		Units = new GameEntityGUID[unitCount];
		if (unitCount > 0) {
			reader.ReadStartElement("Units");
			for (int i = 0; i < Units.Length; i++) {
				Units[i] = (GameEntityGUID)reader.ReadElementString<ulong>("Unit");
			}
			reader.ReadEndElement();
		} else {
			reader.Skip();
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("RequestGarrisonMessageID", RequestGarrisonMessageID);
		base.WriteXml(writer);
		writer.WriteStartElement("Units");
		writer.WriteAttributeString("Count", Units.Length);
		for (int i = 0; i < Units.Length; i++) {
			writer.WriteElementString("Unit", (ulong) Units[i]);
		}
		writer.WriteEndElement();
	}

	public override void Initialize()
	{
		base.Initialize();
		this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
	}

	/// <summary>
	/// Without the request message no units are grouped, so PopulateMission creates nothing.
	/// </summary>
	public override void Load()
	{
		base.Load();
		for(int i = Missions.Count - 1; i >= 0; i--)
		{
			base.CancelMission(Missions[i]);
		}
		var message = this.AIPlayer.Blackboard.GetMessage(this.RequestGarrisonMessageID) as RequestGarrisonMessage;
		
		if (message == null) {
			return;
		}

		AIData_Unit aiDataUnit;
		for (int i = 0; i < Units.Length; i++) {
			// Units that are invalid, lack AI data, lack a garrison or have a UnitProfile design
			// are skipped. Units already in the requested city get Tag 1 and are not grouped.
			if (Units[i].IsValid && aiDataRepository.TryGetAIData(Units[i], out aiDataUnit)) {
				Unit unit = aiDataUnit.Unit;
				if (unit == null) {
					continue;
				}
				if (unit.Garrison == null) {
					continue;
				}
				if (unit.UnitDesign is UnitProfile) {
					continue;
				}
				if (unit.Garrison.GUID == message.CityGuid) {
					aiDataUnit.Tag = 1;
					continue;
				}
				// The first unit seen from a garrison creates its group. If that garrison is an
				// army with AI data, its commander mission is interrupted and the army gets Tag 3.
				if(!this.unitsByGarrison.ContainsKey(aiDataUnit.Unit.Garrison)) {
					this.unitsByGarrison.Add(aiDataUnit.Unit.Garrison, new List<GameEntityGUID>());
					AIData_Army aiDataArmy;
					if (this.aiDataRepository.TryGetAIData(aiDataUnit.Unit.Garrison.GUID, out aiDataArmy)) {
						if (aiDataArmy.CommanderMission != null) {
							aiDataArmy.CommanderMission.Interrupt();
						}
						aiDataArmy.Tag = 3;
					}
				}
				this.unitsByGarrison[aiDataUnit.Unit.Garrison].Add(this.Units[i]);
				aiDataUnit.Tag = 3;
			}
		}
		
	}

	/// <summary>
	/// Only when no mission runs and no group is waiting is the request released as ArmyAvailable
	/// and its ID cleared.
	/// </summary>
	public override void RefreshMission()
	{
		base.RefreshMission();
		if (Missions.Count == 0 && unitsByGarrison.Count == 0) {
			var message = this.AIPlayer.Blackboard.GetMessage(this.RequestGarrisonMessageID) as RequestGarrisonMessage;
			
			if (message == null) {
				return;
			}

			message.ExecutionState = RequestUnitListMessage.RequestUnitListState.ArmyAvailable;

			this.RequestGarrisonMessageID = 0;
		}
	}

	public override void Release()
	{
		var message = this.AIPlayer.Blackboard.GetMessage(this.RequestGarrisonMessageID) as RequestGarrisonMessage;
			
		if (message != null) {
			message.ExecutionState = RequestUnitListMessage.RequestUnitListState.ArmyAvailable;
		}
		base.Release();
		this.RequestGarrisonMessageID = 0;
		this.aiDataRepository = null;
		this.unitsByGarrison.Clear();
	}
	
	/// <summary>
	/// Each group's mission is tagged with the category and "Garrison" and receives the garrison
	/// GUID and that group's unit GUIDs. If the message is missing, the groups are kept for a later
	/// call.
	/// </summary>
	public override void PopulateMission()
	{
		if (this.unitsByGarrison.Count == 0) {
			return;
		}

		var message = this.AIPlayer.Blackboard.GetMessage(this.RequestGarrisonMessageID) as RequestUnitListMessage;
		if (message == null) {
			return;
		}

		var tags = new global::Cyrotor.Tags();
		tags.AddTag(Category.ToString());
		tags.AddTag("Garrison");
		foreach(KeyValuePair<IGarrison, List<GameEntityGUID>> keyValuePair in this.unitsByGarrison) {
			this.PopulationFirstMissionFromCategory(tags, keyValuePair.Key.GUID, keyValuePair.Value.ToArray());
		}
		this.unitsByGarrison.Clear();
	}
	#endregion

}
