/*
 * A quest instruction that creates, retags or removes the quest marker bound to a target entity.
 * Execute looks up the marker by BoundTargetGUID. An existing marker is unregistered when Tags is
 * empty and retagged otherwise. When no marker exists, a new one with MarkerGUID is registered
 * only if Tags is not empty. Creating a marker can also mark its position as explored for Empire,
 * and it sets the marker's fog-of-war visibility.
 */
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestInstruction_UpdateQuestMarker : QuestInstruction
{
	public QuestInstruction_UpdateQuestMarker()
	{
	}

	public GameEntityGUID BoundTargetGUID { get; set; }

	public GameEntityGUID MarkerGUID { get; set; }

	public Tags Tags { get; set; }

	public Empire Empire { get; set; }

	public bool RevealUnexploredLand { get; set; }

	public bool MarkerVisibleInFogOfWar { get; set; }

	public override void Deserialize(BinaryReader reader)
	{
		BoundTargetGUID = reader.ReadUInt64();
		MarkerGUID = reader.ReadUInt64();

		IGameService service = Services.GetService<IGameService>();
		int empireIndex = reader.ReadInt32();
		// The empire is saved by index and resolved against the current game's empires when read;
		// Single throws unless exactly one empire has that index.
		this.Empire = (service.Game as Game).Empires.Single(e => e.Index == empireIndex);
		RevealUnexploredLand = reader.ReadBoolean();
		MarkerVisibleInFogOfWar = reader.ReadBoolean();
		Tags = new Tags();
		// Tags are saved as their string form and parsed back into a new Tags object.
		Tags.ParseTags(reader.ReadString());
	}

	public override bool Execute(Quest quest)
	{
		// An invalid target GUID or any missing service makes the instruction report failure
		// without changing anything.
		if (!BoundTargetGUID.IsValid)
		{
			return false;
		}
		IGameService service = Services.GetService<IGameService>();
		if (service != null)
		{
			Game game = service.Game as Game;
			if (game == null)
			{
				return false;
			}
			IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
			if (gameEntityRepositoryService == null)
			{
				return false;
			}
			IQuestManagementService questManagementService = service.Game.Services.GetService<IQuestManagementService>();
			if (questManagementService == null)
			{
				return false;
			}
			IVisibilityService visibilityService = service.Game.Services.GetService<IVisibilityService>();
			if (visibilityService == null)
			{
				return false;
			}
			QuestMarker questMarker;
			if (questManagementService.TryGetMarkerByBoundTargetGUID(BoundTargetGUID, out questMarker))
			{
				if (Tags.IsNullOrEmpty)
				{
					// Removal unregisters the marker from the entity repository first and then
					// from the quest service, the reverse of the registration order below.
					gameEntityRepositoryService.Unregister(questMarker);
					questManagementService.Unregister(questMarker);
					questMarker = null;
				}
				else
				{
					questMarker.Tags = Tags;
				}
			}
			else if (!Tags.IsNullOrEmpty)
			{
				questMarker = new QuestMarker();
				questMarker.GUID = MarkerGUID;
				questMarker.BoundTargetGUID = BoundTargetGUID;
				questMarker.QuestGUID = quest.GUID;
				questMarker.Tags = Tags;
				if (RevealUnexploredLand) 
				{
					visibilityService.SetWorldPositionAsExplored(questMarker.WorldPosition, this.Empire);
					visibilityService.NotifyVisibilityHasChanged((Empire)this.Empire);
				}
				// The new marker is registered with the quest service and then the entity
				// repository, and its fog-of-war visibility is set last.
				questManagementService.Register(questMarker);
				gameEntityRepositoryService.Register(questMarker);
				questMarker.SetVisibilityInFogOfWar(MarkerVisibleInFogOfWar);
			}
			return true;
		}
		return false;
	}

	public override void Serialize(BinaryWriter writer)
	{
		// The order here must match Deserialize: target GUID, marker GUID, empire index, the two
		// flags, then the tags text.
		writer.Write(BoundTargetGUID);
		writer.Write(MarkerGUID);
		writer.Write(this.Empire.Index);
		writer.Write(RevealUnexploredLand);
		writer.Write(MarkerVisibleInFogOfWar);
		writer.Write(Tags.ToString());
	}
}
