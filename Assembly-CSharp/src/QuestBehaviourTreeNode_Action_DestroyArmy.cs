/*
 * An action node that orders an army destroyed on behalf of the game's first lesser empire.
 * Initialize finds that empire and stores it in QuestEmpire. Execute reads the army GUID from the
 * quest variable named by ArmyGUIDVarName and posts an OrderDestroyArmy through the empire's
 * server controller, so Initialize has to succeed before Execute runs.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public class QuestBehaviourTreeNode_Action_DestroyArmy : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_DestroyArmy()
	{
		QuestEmpire = null;
	}

	[XmlAttribute("ArmyGUIDVarName")]
	public string ArmyGUIDVarName { get; set; }

	[XmlIgnore]
	public Empire QuestEmpire { get; set; }

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		ulong armyGuid;
		// A missing variable or a zero GUID posts nothing, but the node still reports Success.
		if (questBehaviour.TryGetQuestVariableValueByName(ArmyGUIDVarName, out armyGuid) && armyGuid != 0UL)
		{
            OrderDestroyArmy orderDestroyArmy = new OrderDestroyArmy(QuestEmpire.Index, armyGuid);
            QuestEmpire.PlayerControllers.Server.PostOrder(orderDestroyArmy);
		}
		return State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
        IGameService service = Services.GetService<IGameService>();
        if (service == null || service.Game == null)
        {
            return false;
        }
        Game game = service.Game as Game;
        if (game == null)
        {
            return false;
        }
		IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			return false;
		}
		// The first LesserEmpire in the game's empire list is used; if there is none,
		// initialization fails.
		QuestEmpire = game.Empires.FirstOrDefault(match => match is LesserEmpire);
		if (QuestEmpire == null)
		{
			return false;
		}
		return base.Initialize(questBehaviour);
	}
}
