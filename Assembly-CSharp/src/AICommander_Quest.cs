/*
 * Drives one army toward one quest objective. The mission is chosen by tags: the Quest category
 * plus the objective's behaviour name, and for "Offense" also the kind of target entity, falling
 * back to "Roaming" when the target is neither a city nor an army. The commander counts as
 * finished once its army is null or no longer in the game entity repository. The army is saved as
 * its GUID, with zero for none, and the objective as a child element after the base data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class AICommander_Quest : AICommander, IXmlSerializable
{
    public AICommander_Quest()
        : base(AICommanderMissionDefinition.AICommanderCategory.Quest)
    {
        this.Objective = null;
        this.Army = null;
    }

    public QuestArmyObjective Objective { get; set; }
    public Army Army { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        ulong attribute = reader.GetAttribute<ulong>("ArmyGUID");
        this.Army = null;
        // A zero GUID means no army; the as-cast also leaves Army null when the entity found is
        // not an army.
        if (attribute != 0ul)
        {
            IGameService gameService = Services.GetService<IGameService>();

            Game game = gameService.Game as Game;
            IGameEntityRepositoryService service = game.Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            service.TryGetValue((GameEntityGUID)attribute, out gameEntity);
            this.Army = (gameEntity as Army);
        }
        base.ReadXml(reader);
        // The objective is read after the base data, in the same order WriteXml writes it;
        // swapping the two would misread saves.
        this.Objective = reader.ReadElementSerializable<QuestArmyObjective>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("ArmyGUID", (ulong)((this.Army == null) ? GameEntityGUID.Zero : this.Army.GUID));
        base.WriteXml(writer);
        IXmlSerializable value = this.Objective;
        writer.WriteElementSerializable<IXmlSerializable>(ref value);
    }

    public override bool IsMissionFinished(bool forceStep)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();

        return (this.Army == null) || !gameEntityRepositoryService.Contains(this.Army.GUID);
    }

    public override void RefreshMission()
    {
        base.RefreshMission();
        this.PopulateMission();
        this.EvaluateMission();
        this.PromoteMission();
    }

    public override void PopulateMission()
    {
        // Missions are populated only once, and later refreshes keep the existing mission.
        if (this.Missions.Count > 0)
            return;

        Tags tags = new Tags();
        tags.AddTag(this.Category.ToString());
        tags.AddTag(this.Objective.BehaviourName);

        if (this.Objective.BehaviourName == "Offense")
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();

            IGameEntity gameEntity;
            gameEntityRepositoryService.TryGetValue(this.Objective.TargetGUID, out gameEntity);

            if (gameEntity is City)
            {
                tags.AddTag("City");
            }
            else if (gameEntity is Army)
            {
                tags.AddTag("Army");
            }
            else
            {
                // When the target is missing or is another kind of entity, "Offense" is swapped
                // for "Roaming", which selects the patrolling mission instead.
                tags.RemoveTag(this.Objective.BehaviourName);
                tags.AddTag("Roaming");
            }
        }

        // The objective and the army are handed to the first matching mission's parameters in this
        // order.
        this.PopulationFirstMissionFromCategory(tags, new object[]
        {
            this.Objective,
            this.Army
        });
    }

    /// <summary>
    /// Releases this instance.
    /// </summary>
    public override void Release()
    {
        base.Release();
        this.Objective = null;
        this.Army = null;
    }
}
