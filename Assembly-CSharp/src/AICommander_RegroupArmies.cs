/*
 * Groups the units of an army request by the garrison that currently holds them and starts one
 * regroup mission per garrison. Load fetches the RequestArmyMessage from the AI player's
 * blackboard, sorts each valid, non-profile unit into unitsByGarrison, tags unit and army data,
 * and copies the message's final position. PopulateMission turns each bucket into a mission and
 * then empties the map, which is what lets IsMissionFinished report completion. The first entry of
 * Missions is treated as the master; HasNoMoreSlaves and GetNextAvailableSlave look at the other
 * missions. Units, the message ID and FinalPosition go through WriteXml/ReadXml, but the garrison
 * map does not.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_RegroupArmies : AICommander, IXmlSerializable
{
    /// <summary>
    /// Bucket for the requested units found in one garrison; Units starts as an empty list so Load
    /// can append to it without a null check.
    /// </summary>
    private class GarrisonInfos
    {
        public List<GameEntityGUID> Units { get; set; }
        public PathfindingResult PathfindingResult { get; set; }

        public GarrisonInfos()
        {
            this.Units = new List<GameEntityGUID>();
        }
    }

    private IAIDataRepositoryAIHelper aiDataRepository;
    /// <summary>
    /// Filled by Load and drained by PopulateMission; while it still has entries, IsMissionFinished
    /// returns false.
    /// </summary>
    private Dictionary<IGarrison, AICommander_RegroupArmies.GarrisonInfos> unitsByGarrison = new Dictionary<IGarrison, AICommander_RegroupArmies.GarrisonInfos>();

    /// <summary>
    /// Leaves Units null, so ReadXml or the caller must set it before Load or WriteXml read
    /// Units.Length.
    /// </summary>
    public AICommander_RegroupArmies() : base(AICommanderMissionDefinition.AICommanderCategory.Regroup)
    {
    }

    /// <summary>
    /// requestId is the blackboard message ID that Load, RefreshMission and Release look up.
    /// </summary>
    public AICommander_RegroupArmies(GameEntityGUID[] units, ulong requestId) : base(AICommanderMissionDefinition.AICommanderCategory.Regroup)
    {
        this.Units = units;
        this.RequestArmyMessageID = requestId;
    }

    /// <summary>
    /// The first mission in Missions, or null when there are none.
    /// </summary>
    public AICommanderMission MasterMission
    {
        get
        {
            if (this.Missions.Count > 0)
            {
                return this.Missions[0];
            }
            return null;
        }
    }

    public GameEntityGUID[] Units { get; set; }

    public ulong RequestArmyMessageID { get; set; }

    public WorldPosition FinalPosition { get; set; }

    public override void Initialize()
    {
        base.Initialize();
        this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
    }

    public override bool IsMissionFinished(bool forceStep)
    {
        // Both conditions must hold, so the commander cannot finish before every garrison bucket
        // has been turned into a mission.
        return base.IsMissionFinished(forceStep) && this.unitsByGarrison.Count == 0;
    }
    
    public override void Load()
    {
        base.Load();
        // When missions already exist, the buckets are not rebuilt, so the same units are not
        // grouped a second time.
        if (this.Missions.Count > 0)
        {
            return;
        }
        RequestArmyMessage message = this.AIPlayer.Blackboard.GetMessage(this.RequestArmyMessageID) as RequestArmyMessage;
        // Without the message nothing is grouped and FinalPosition keeps its previous value.
        if (message == null)
        {
            return;
        }
        for (int i = 0; i < this.Units.Length; i++)
        {
            AIData_Unit aidata_Unit;
            if (this.Units[i].IsValid && this.aiDataRepository.TryGetAIData<AIData_Unit>(this.Units[i], out aidata_Unit))
            {
                Unit unit = aidata_Unit.Unit;
                if (unit == null)
                {
                    continue;
                }
                // Units whose design is a UnitProfile are skipped and keep their tag.
                if (unit.UnitDesign is UnitProfile)
                {
                    continue;
                }
                // Only the first unit from a garrison creates its bucket and tags the army. For
                // example, units A and B in garrison G1 and unit C in G2 produce {G1: [A, B], G2:
                // [C]}, which later becomes two missions.
                if (!this.unitsByGarrison.ContainsKey(aidata_Unit.Unit.Garrison))
                {
                    AICommander_RegroupArmies.GarrisonInfos value = new AICommander_RegroupArmies.GarrisonInfos();
                    this.unitsByGarrison.Add(aidata_Unit.Unit.Garrison, value);
                    AIData_Army aidata_Army;
                    if (this.aiDataRepository.TryGetAIData<AIData_Army>(aidata_Unit.Unit.Garrison.GUID, out aidata_Army))
                    {
                        aidata_Army.Tag = 3u;
                    }
                }
                this.unitsByGarrison[aidata_Unit.Unit.Garrison].Units.Add(unit.GUID);
                aidata_Unit.Tag = 3u;
            }
        }
        this.FinalPosition = message.FinalPosition;
    }

    public override void ReadXml(XmlReader reader)
    {
        // Read before base.ReadXml, matching the order in which WriteXml writes it.
        this.RequestArmyMessageID = reader.GetAttribute<ulong>("RequestArmyMessageID");
        base.ReadXml(reader);
        // Count sizes the array. When it is zero, the Units element is skipped as a whole instead
        // of being entered.
        int unitCount = reader.GetAttribute<int>("Count");
        this.Units = new GameEntityGUID[unitCount];
        if (unitCount > 0)
        {
            reader.ReadStartElement("Units");
            for (int i = 0; i < this.Units.Length; i++)
            {
                this.Units[i] = reader.ReadElementString<ulong>("Unit");
            }
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip();
        }
        // Treated as optional when reading, although WriteXml always writes it.
        if (reader.IsStartElement("FinalPosition"))
        {
            this.FinalPosition = reader.ReadElementSerializable<WorldPosition>("FinalPosition");
        }
    }

    public override void RefreshMission()
    {
        base.RefreshMission();
        // If the master is not found among Missions, every mission is cancelled and the request
        // message is set back to Pending.
        if (this.MasterMission != null)
        {
            bool masterMissionFound = false;
            for (int i = 0; i < this.Missions.Count; i++)
            {
                if (this.Missions[i] == this.MasterMission)
                {
                    masterMissionFound = true;
                    break;
                }
            }
            if (!masterMissionFound)
            {
                // Walks backwards so the loop stays valid if CancelMission removes entries from
                // Missions.
                for (int i = this.Missions.Count - 1; i >= 0; i--)
                {
                    this.CancelMission(this.Missions[i]);
                }
                RequestArmyMessage message = this.AIPlayer.Blackboard.GetMessage(this.RequestArmyMessageID) as RequestArmyMessage;
                if (message == null)
                {
                    return;
                }
                message.ExecutionState = RequestUnitListMessage.RequestUnitListState.Pending;
                return;
            }
        }
    }

    public override void PopulateMission()
    {
        // Creates one mission per garrison, passing the garrison GUID and its unit array, with
        // tags made of the category name and "Armies". Clearing the map afterwards lets
        // IsMissionFinished succeed and stops a later call from creating the same missions again.
        if (this.unitsByGarrison.Count > 0)
        {
            Tags tags = new Tags();
            tags.AddTag(base.Category.ToString());
            tags.AddTag("Armies");
            foreach (KeyValuePair<IGarrison, AICommander_RegroupArmies.GarrisonInfos> pair in this.unitsByGarrison)
            {
                base.PopulationFirstMissionFromCategory(tags, new object[]
                {
                pair.Key.GUID,
                pair.Value.Units.ToArray()
                });
            }
            this.unitsByGarrison.Clear();
        }
    }

    public override void Release()
    {
        RequestArmyMessage message = this.AIPlayer.Blackboard.GetMessage(this.RequestArmyMessageID) as RequestArmyMessage;
        // Unless the request has already reached ArmyAvailable, it is returned to Pending.
        if (message != null && message.ExecutionState != RequestUnitListMessage.RequestUnitListState.ArmyAvailable)
        {
            message.ExecutionState = RequestUnitListMessage.RequestUnitListState.Pending;
        }
        this.unitsByGarrison.Clear();
        this.aiDataRepository = null;
        base.Release();
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("RequestArmyMessageID", this.RequestArmyMessageID);
        base.WriteXml(writer);
        writer.WriteStartElement("Units");
        // ReadXml relies on this attribute to size the Units array.
        writer.WriteAttributeString<int>("Count", this.Units.Length);
        for (int i = 0; i < this.Units.Length; i++)
        {
            writer.WriteElementString<ulong>("Unit", this.Units[i]);
        }
        writer.WriteEndElement();
        // Assigned to an IXmlSerializable local because WriteElementSerializable takes it by ref.
        IXmlSerializable finalPosition = this.FinalPosition;
        writer.WriteElementSerializable<IXmlSerializable>("FinalPosition", ref finalPosition);
    }

    /// <summary>
    /// True when any mission, the master included, is bound to the given army GUID.
    /// </summary>
    public bool IsArmyRegroupable(GameEntityGUID armyGuid)
    {
        for (int i = 0; i < this.Missions.Count; i++)
        {
            if (this.Missions[i].AIDataArmyGUID == armyGuid)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false when there is no master. Otherwise it returns true only if every non-master
    /// mission has completed with Success; the loop stops at the first unfinished one, so the count
    /// is only ever 0 or 1.
    /// </summary>
    public bool HasNoMoreSlaves()
    {
        if (this.MasterMission == null)
        {
            return false;
        }
        int unfinishedCount = 0;
        for (int i = 0; i < this.Missions.Count; i++)
        {
            if (this.Missions[i] != this.MasterMission && this.Missions[i].Completion != AICommanderMission.AICommanderMissionCompletion.Success)
            {
                unfinishedCount++;
                break;
            }
        }
        return unfinishedCount == 0;
    }

    /// <summary>
    /// Returns the army GUID of the first non-master mission that has not succeeded, or
    /// GameEntityGUID.Zero when there is none.
    /// </summary>
    public GameEntityGUID GetNextAvailableSlave()
    {
        for (int i = 0; i < this.Missions.Count; i++)
        {
            if (this.Missions[i] != this.MasterMission && this.Missions[i].Completion != AICommanderMission.AICommanderMissionCompletion.Success)
            {
                return this.Missions[i].AIDataArmyGUID;
            }
        }
        return GameEntityGUID.Zero;
    }
}
