/*
 * Creates or updates a map marker bound to a target game entity for the quest's initiator. When no
 * GUID was set in XML, Initialize takes the target from the first element of a quest variable.
 * Execute asks the quest management service for a marker already bound to that GUID. If one
 * exists, it pushes an update that reuses the marker's GUID. Otherwise it pushes a new marker with
 * a freshly generated GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class QuestBehaviourTreeNode_Action_UpdateQuestMarker : QuestBehaviourTreeNode_Action
{
	[XmlIgnore]
	public Cyrotor.Tags Tags
	{
		get;
		set;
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

	/// <summary>
	/// Setting this attribute replaces Tags with a freshly parsed set, so tags from an earlier
	/// value are not kept.
	/// </summary>
	[XmlAttribute("Tags")]
	public string XmlSerializableTags
	{
		get
		{
			return this.Tags.ToString();
		}
		set
		{
			this.Tags = new Cyrotor.Tags();
			this.Tags.ParseTags(value);
		}
	}

	[XmlAttribute]
	public bool RevealUnexploredLand
	{
		get;
		set;
	}

	[XmlAttribute]
	public bool MarkerVisibleInFogOfWar
	{
		get;
		set;
	}

	public QuestBehaviourTreeNode_Action_UpdateQuestMarker()
	{
		this.Tags = new Cyrotor.Tags();
		this.RevealUnexploredLand = false;
		this.MarkerVisibleInFogOfWar = false;
	}

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		IGameService service = Services.GetService<IGameService>();
		if (service == null)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
		}
		IQuestManagementService questManagementService = service.Game.Services.GetService<IQuestManagementService>();
		if (questManagementService == null)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
		}
		QuestMarker questMarker;
		if (questManagementService.TryGetMarkerByBoundTargetGUID((GameEntityGUID)this.TargetEntityGUID, out questMarker))
		{
			QuestInstruction_UpdateQuestMarker instruction = new QuestInstruction_UpdateQuestMarker
			{
				BoundTargetGUID = (GameEntityGUID)this.TargetEntityGUID,
				MarkerGUID = questMarker.GUID,
				Tags = this.Tags,
				Empire = questBehaviour.Initiator
			};
			questBehaviour.Push(instruction);
		}
		else
		{
			// If there is no marker yet and no tags, nothing is created and the node still
			// succeeds.
			if (this.Tags.IsNullOrEmpty)
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}
			QuestInstruction_UpdateQuestMarker instruction = new QuestInstruction_UpdateQuestMarker
			{
				BoundTargetGUID = (GameEntityGUID)this.TargetEntityGUID,
				MarkerGUID = gameEntityRepositoryService.GenerateGUID(),
				Tags = this.Tags,
				Empire = questBehaviour.Initiator,
				RevealUnexploredLand = this.RevealUnexploredLand,
				MarkerVisibleInFogOfWar = this.MarkerVisibleInFogOfWar
			};
			questBehaviour.Push(instruction);
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// A GUID of zero means unset. The variable's object must be an enumerable whose first
		// element is a game entity. A non-enumerable or empty object throws inside the try, and
		// the catch turns that into a failed Initialize.
		if (this.TargetEntityGUID == 0uL)
		{
			QuestVariable questVariableByName = questBehaviour.GetQuestVariableByName(this.TargetEntityVarName);
			if (questVariableByName == null)
			{
				return false;
			}
			if (questVariableByName.Object == null)
			{
				return false;
			}
			try
			{
				IEnumerable<object> enumerable = questVariableByName.Object as IEnumerable<object>;
				IGameEntity gameEntity = enumerable.ElementAt(0) as IGameEntity;
				if (gameEntity == null)
				{
					return false;
				}
				this.TargetEntityGUID = (ulong)gameEntity.GUID;
			}
			catch
			{
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}
}
