/*
 * Completes a quest step when a unit interacts with a chosen target entity, and publishes who
 * interacted and with what as quest variables. Initialize connects the entity repository and
 * resolves the target GUID from a named quest variable. It also rebuilds output variables from
 * GUIDs already held in the node's serialized fields. Execute then tests each interaction event
 * against the target. On a match, it stores the instigator and target GUIDs in the node and writes
 * them to the quest's variable list through AddQuestVariables.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestBehaviourTreeNode_Decorator_InteractWith : QuestBehaviourTreeNode_Decorator<EventInteractWith>
{
	public QuestBehaviourTreeNode_Decorator_InteractWith()
	{
		// Zero marks both GUIDs as not yet known, and Initialize checks for it before using either
		// value.
		InstigatorGUID = (ulong)GameEntityGUID.Zero;
		TargetEntityGUID = (ulong)GameEntityGUID.Zero;
	}

	[XmlElement]
	public ulong TargetEntityGUID
	{
		get;
		set;
	}

	[XmlAttribute]
	public string TargetEntityVarName
	{
		get;
		set;
	}

	[XmlAttribute]
	public string Output_InstigatorGUIDVarName
	{
		get;
		set;
	}

	[XmlAttribute]
	public string Output_InstigatorSimObjectVarName
	{
		get;
		set;
	}

	[XmlAttribute]
	public string Output_InteractionTargetVarName
	{
		get;
		set;
	}

	[XmlElement]
	public ulong InstigatorGUID
	{
		get;
		set;
	}

	/// <summary>
	/// Resolved in Initialize from the running game's services; Initialize fails when it cannot be
	/// found.
	/// </summary>
	[Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService
	{
		get;
		set;
	}

	protected override State Execute(QuestBehaviour questBehaviour, EventInteractWith e, params object[] parameters)
	{
		// An empty TargetEntityVarName makes every interaction match, whatever TargetEntityGUID
		// holds; otherwise the event's target must equal the resolved target GUID.
		if (e.Target.GUID == (GameEntityGUID)TargetEntityGUID || string.IsNullOrEmpty(TargetEntityVarName))
		{
			// Both GUIDs are stored before AddQuestVariables runs, because
			// AddInstigatorGUIDToQuestVariable reads InstigatorGUID rather than the event.
			InstigatorGUID = (ulong)e.Instigator.GUID;
			TargetEntityGUID = (ulong)e.Target.GUID;
			AddQuestVariables(questBehaviour, e);
			return State.Success;
		}
		return State.Failure;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		IGameService service = Services.GetService<IGameService>();
		if (service == null)
		{
			return false;
		}
		GameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		if (GameEntityRepositoryService == null)
		{
			return false;
		}
		// The target is looked up only when no GUID is set yet and a variable name is given, and
		// it is taken as the first element of the variable's object read as a sequence.
		if (TargetEntityGUID == 0uL && !string.IsNullOrEmpty(TargetEntityVarName))
		{
			QuestVariable questVariableByName = questBehaviour.GetQuestVariableByName(TargetEntityVarName);
			if (questVariableByName == null)
			{
				return false;
			}
			if (questVariableByName.Object == null)
			{
				return false;
			}
			// The catch turns two failures into a failed initialization: an object that is not a
			// sequence, where the as-cast yields null, and an empty sequence, both of which make
			// ElementAt throw.
			try
			{
				IGameEntity gameEntity = (questVariableByName.Object as System.Collections.Generic.IEnumerable<object>).ElementAt(0) as IGameEntity;
				if (gameEntity == null)
				{
					return false;
				}
				TargetEntityGUID = (ulong)gameEntity.GUID;
			}
			catch
			{
				return false;
			}
		}
		// Republishes the target as a variable when its GUID is already known. A GUID missing from
		// the repository fails initialization, while an entity that is not a
		// SimulationObjectWrapper is skipped without failing.
		if (!string.IsNullOrEmpty(Output_InteractionTargetVarName) && TargetEntityGUID != 0)
		{
			IGameEntity entity;
			if (!GameEntityRepositoryService.TryGetValue((GameEntityGUID)TargetEntityGUID, out entity))
			{
				return false;
			}
			SimulationObjectWrapper simulationObjectWrapper = entity as SimulationObjectWrapper;
			if (simulationObjectWrapper != null)
			{
				QuestVariable questVariable = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == Output_InteractionTargetVarName);
				if (questVariable == null)
				{
					questVariable = new QuestVariable(Output_InteractionTargetVarName);
					questBehaviour.QuestVariables.Add(questVariable);
				}
				questVariable.Object = simulationObjectWrapper;
			}
		}
		// A non-zero InstigatorGUID means Execute has already matched once; the output variables
		// are recreated from it only when the GUID variable is absent from the quest.
		if ((GameEntityGUID)InstigatorGUID != GameEntityGUID.Zero)
		{
			QuestVariable instigatorGUIDVariable = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == Output_InstigatorGUIDVarName);
			if (instigatorGUIDVariable == null)
			{
				instigatorGUIDVariable = new QuestVariable(Output_InstigatorGUIDVarName);
				questBehaviour.QuestVariables.Add(instigatorGUIDVariable);
				instigatorGUIDVariable.Object = InstigatorGUID;
				QuestVariable instigatorVariable = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == Output_InstigatorSimObjectVarName);
				if (instigatorVariable == null)
				{
					// The army is searched only among the quest initiator's armies, so an
					// instigator from another empire leaves the sim-object variable unset.
					DepartmentOfDefense agency = questBehaviour.Initiator.GetAgency<DepartmentOfDefense>();
					Army army = agency.Armies.FirstOrDefault((Army match) => match.GUID == (GameEntityGUID)InstigatorGUID);
					if (army != null)
					{
						instigatorVariable = new QuestVariable(Output_InstigatorSimObjectVarName);
						questBehaviour.QuestVariables.Add(instigatorVariable);
						instigatorVariable.Object = army;
					}
				}
			}
		}
		return base.Initialize(questBehaviour);
	}

	/// <summary>
	/// Takes the GUID from the field, not from e, so Execute must assign InstigatorGUID before this
	/// runs.
	/// </summary>
	protected void AddInstigatorGUIDToQuestVariable(QuestBehaviour questBehaviour, EventInteractWith e)
	{
		QuestVariable questVariable = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == Output_InstigatorGUIDVarName);
		if (questVariable == null)
		{
			questVariable = new QuestVariable(Output_InstigatorGUIDVarName);
			questBehaviour.QuestVariables.Add(questVariable);
		}
		questVariable.Object = InstigatorGUID;
	}

	protected void AddInstigatorSimObjectToQuestVariable(QuestBehaviour questBehaviour, EventInteractWith e)
	{
		// When no army of the initiator matches the instigator, an existing variable of this name
		// keeps its old value.
		DepartmentOfDefense agency = questBehaviour.Initiator.GetAgency<DepartmentOfDefense>();
		Army army = agency.Armies.FirstOrDefault((Army match) => match.GUID == e.Instigator.GUID);
		if (army != null)
		{
			QuestVariable questVariable = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == Output_InstigatorSimObjectVarName);
			if (questVariable == null)
			{
				questVariable = new QuestVariable(Output_InstigatorSimObjectVarName);
				questBehaviour.QuestVariables.Add(questVariable);
			}
			questVariable.Object = army;
		}
	}

	protected void AddInteractionTargetToQuestVariable(QuestBehaviour questBehaviour, EventInteractWith e)
	{
		SimulationObjectWrapper simulationObjectWrapper = e.Target as SimulationObjectWrapper;
		if (simulationObjectWrapper != null)
		{
			QuestVariable questVariable = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == Output_InteractionTargetVarName);
			if (questVariable == null)
			{
				questVariable = new QuestVariable(Output_InteractionTargetVarName);
				questBehaviour.QuestVariables.Add(questVariable);
			}
			questVariable.Object = simulationObjectWrapper;
		}
	}

	/// <summary>
	/// Each output is written only when its variable name is configured, and an existing variable
	/// with the same name is overwritten rather than duplicated.
	/// </summary>
	protected void AddQuestVariables(QuestBehaviour questBehaviour, EventInteractWith e)
	{
		if (!string.IsNullOrEmpty(Output_InstigatorGUIDVarName))
		{
			AddInstigatorGUIDToQuestVariable(questBehaviour, e);
		}
		if (!string.IsNullOrEmpty(Output_InstigatorSimObjectVarName))
		{
			AddInstigatorSimObjectToQuestVariable(questBehaviour, e);
		}
		if (!string.IsNullOrEmpty(Output_InteractionTargetVarName))
		{
			AddInteractionTargetToQuestVariable(questBehaviour, e);
		}
	}
}
