/*
 * Holds the unit GUIDs to gather and the ID of the blackboard request message that asked for them.
 * PopulateMission creates a single mission from the Regroup category, tagged Garrison or Army
 * according to the request type. It passes the units and the ID as parameters, and the mission
 * reads them back through its Commander. Both values are saved and restored with the commander.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public class AICommander_RegroupArmy : AICommander
{
    /// <summary>
    /// GUIDs of the units to gather; the mission's SetParameters groups them by garrison.
    /// </summary>
    public GameEntityGUID[] Units { get; set; }

    public ulong RequestArmyMessageID { get; set; }

    public AICommander_RegroupArmy()
        : base(AICommanderMissionDefinition.AICommanderCategory.Regroup)
    {
    }

    public AICommander_RegroupArmy(GameEntityGUID[] units, ulong requestId)
        : base(AICommanderMissionDefinition.AICommanderCategory.Regroup)
    {
        this.Units = units;
        this.RequestArmyMessageID = requestId;
    }

    /// <summary>
    /// Reads in the order WriteXml writes: the ID attribute, then the base data, then the Units
    /// element's Count. A count of zero gives an empty array, and the element is skipped.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        this.RequestArmyMessageID = reader.GetAttribute<ulong>("RequestArmyMessageID");
        base.ReadXml(reader);
        int attribute = reader.GetAttribute<int>("Count");
        this.Units = new GameEntityGUID[attribute];
        if (attribute > 0)
        {
            reader.ReadStartElement("Units");
            for (int i = 0; i < this.Units.Length; i++)
            {
                this.Units[i] = (GameEntityGUID)reader.ReadElementString<ulong>("Unit");
            }
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip();
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("RequestArmyMessageID", this.RequestArmyMessageID);
        base.WriteXml(writer);
        writer.WriteStartElement("Units");
        writer.WriteAttributeString<int>("Count", this.Units.Length);
        for (int i = 0; i < this.Units.Length; i++)
        {
            writer.WriteElementString<ulong>("Unit", (ulong)this.Units[i]);
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Creates a mission only once, and only while the request message is still on the blackboard.
    /// </summary>
    public override void PopulateMission()
    {
        if (base.Missions.Count > 0)
        {
            return;
        }
        RequestUnitListMessage requestUnitListMessage = base.AIPlayer.Blackboard.GetMessage(this.RequestArmyMessageID) as RequestUnitListMessage;
        if (requestUnitListMessage == null)
        {
            return;
        }
        Cyrotor.Tags tags = new Cyrotor.Tags();
        tags.AddTag(this.Category.ToString());
        if (requestUnitListMessage is RequestGarrisonMessage)
        {
            tags.AddTag("Garrison");
        }
        else
        {
            tags.AddTag("Army");
        }
        base.PopulationFirstMissionFromCategory(tags, new object[]
        {
            this.Units,
            this.RequestArmyMessageID
        });
    }
}
