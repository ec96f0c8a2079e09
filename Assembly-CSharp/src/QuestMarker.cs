using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// A mark that a quest puts on a game entity (its bound target): registered in the game entity repository and the
/// quest manager, it stands where its target stands and shows to the empires of its quest, in the fog of war too
/// when it is set to.
/// </summary>
public class QuestMarker : IGameEntity, IWorldPositionable
{
	public QuestMarker()
	{
		this.Tags = new Tags();
	}

	public GameEntityGUID GUID { get; set; }

	public GameEntityGUID BoundTargetGUID { get; set; }

	public GameEntityGUID QuestGUID { get; set; }

	public Tags Tags { get; set; }

	public bool VisibleInFogOfWar { get; private set; }

	/// <summary>
	/// Gets where the bound target stands now (an invalid position when the target is gone or stands nowhere).
	/// </summary>
	public WorldPosition WorldPosition
	{
		get
		{
			IGameEntityRepositoryService repository = QuestMarker.GetGameService<IGameEntityRepositoryService>();
			IGameEntity target;
			if (repository != null && repository.TryGetValue(this.BoundTargetGUID, out target) && target is IWorldPositionable)
			{
				return (target as IWorldPositionable).WorldPosition;
			}

			return WorldPosition.Invalid;
		}
	}

	/// <summary>
	/// The marker shows to an empire of its quest, where the empire sees the position (or has explored it, for a
	/// marker visible in the fog of war).
	/// </summary>
	public bool IsVisibleFor(Empire empire)
	{
		IQuestRepositoryService questRepository = QuestMarker.GetGameService<IQuestRepositoryService>();
		Quest quest;
		if (empire == null || questRepository == null || !questRepository.TryGetValue(this.QuestGUID, out quest) || (quest.EmpireBits & (1 << empire.Index)) == 0)
		{
			return false;
		}

		IVisibilityService visibilityService = QuestMarker.GetGameService<IVisibilityService>();
		WorldPosition worldPosition = this.WorldPosition;
		if (visibilityService == null || !worldPosition.IsValid)
		{
			return worldPosition.IsValid;
		}

		return this.VisibleInFogOfWar ? visibilityService.IsWorldPositionExploredFor(worldPosition, empire) : visibilityService.IsWorldPositionVisibleFor(worldPosition, empire);
	}

	public void SetVisibilityInFogOfWar(bool visible)
	{
		this.VisibleInFogOfWar = visible;
	}

	private static T GetGameService<T>() where T : class, IService
	{
		IGameService gameService = Services.GetService<IGameService>();
		return (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<T>() : null;
	}
}
