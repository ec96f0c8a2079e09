/*
 * Turns quest objectives into commanders. On Initialize it subscribes to the objective-change
 * event of this empire's DepartmentOfDefense, and each event builds a new AICommander_Quest for
 * the named army and objective and adds it to the controller. Release unsubscribes, so events are
 * handled only between Initialize and Release.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.Collections;
using System.Xml.Serialization;

public class AILayer_QuestManager : AILayerCommanderController, Cyrotor.Xml.Serialization.IXmlSerializable
{
    private DepartmentOfDefense departmentOfDefense;

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
    }

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);
        this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_QuestManager_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds));
        this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_QuestManager_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds));

        this.departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
        // This subscription is paired with the removal in Release; without that removal, the
        // department would keep calling this layer after it is released.
        this.departmentOfDefense.ObjectiveUpdateChange += new EventHandler<ArmyObjectiveUpdatedEventArgs>(this.OnArmyObjectiveUpdated);
    }

    public override IEnumerator Load()
    {
        yield return base.Load();
    }

    
    public override void Release()
    {
        base.Release();
        if (this.departmentOfDefense != null)
        {
            // A new delegate over the same method removes the earlier subscription, because
            // delegates compare by target and method.
            this.departmentOfDefense.ObjectiveUpdateChange -= new EventHandler<ArmyObjectiveUpdatedEventArgs>(this.OnArmyObjectiveUpdated);
            this.departmentOfDefense = null;
        }
    }

    protected void OnArmyObjectiveUpdated(object sender, ArmyObjectiveUpdatedEventArgs eventArgs)
    {
        this.GenerateNewCommander(eventArgs.ArmyGUID, eventArgs.Objective);
    }

    protected void GenerateNewCommander(GameEntityGUID armyGUID, QuestArmyObjective objective)
    {
        // A null objective creates no commander.
        if (objective != null)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            // When the GUID no longer resolves to an army, for example because the army was
            // destroyed before the event was handled, nothing is created.
            if (!gameEntityRepositoryService.TryGetValue(armyGUID, out gameEntity) || !(gameEntity is Army))
            {
                return;
            }
            // The commander gets this entity's player and empire along with the army and objective
            // it will act on.
            AICommander_Quest commander = new AICommander_Quest()
            {
                Army = gameEntity as Army,
                Objective = objective,
                AIPlayer = this.AIEntity.AIPlayer,
                Empire = this.AIEntity.Empire
            };

            this.AddCommander(commander, true);
        }
    }
}
