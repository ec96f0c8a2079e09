/*
 * Tracks the game's seasons as a chain of definitions, each linked to the next by its
 * following-season name. Ignite builds one Season per database definition and sets the index to
 * -1. The first OnBeginTurn picks the starting season, dates it and its successors, and posts an
 * OrderChangeSeason. Later turns switch seasons when the current one's end turn is reached or when
 * the configured infinite season is due. OverrideSeasonSettings copies a packed schedule back by
 * position and applies descriptors, global tags and events.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SeasonManager : GameAncillary, IXmlSerializable, IService, ISeasonService
{
	/// <summary>
	/// Filled in Ignite in database order; saved XML, currentSeasonIndex and OverrideSeasonSettings
	/// all address seasons by this position rather than by name.
	/// </summary>
	protected Season[] seasons;

	/// <summary>
	/// Stays false until a season has been broadcast or an override arrives; until then OnBeginTurn
	/// does not advance seasons.
	/// </summary>
	protected bool initialBrodcastDone = false;

	/// <summary>
	/// A value of -1 means no season has been chosen yet, which OnBeginTurn treats as a new game.
	/// </summary>
	protected int currentSeasonIndex;

	protected Game game;

	protected IDatabase<SimulationDescriptor> simulationDescriptorDatabase;

	protected string startingSeasonName;

	/// <summary>
	/// When this is empty, no season is forced; otherwise OnBeginTurn switches to this season once
	/// the turn reaches infiniteSeasonStartingTurn.
	/// </summary>
	protected string infiniteSeasonDefinitionName;
	
	protected int infiniteSeasonStartingTurn;

	protected IEventService eventService;

	private static readonly System.Random estimateRandom = new System.Random();

	public event EventHandler<SeasonChangeEventArgs> SeasonChange;

	#region ISeasonService Implementation

	/// <summary>
	/// Returns -1 for null; the other turn getters below also use -1 as their no-answer value.
	/// </summary>
	int ISeasonService.GetExactSeasonStartTurn(Season season)
	{
		if (season == null)
		{
			return -1;
		}
		return season.StartTurn;
	}

	int ISeasonService.GetExactSeasonEndTurn(Season season)
	{
		if (season == null)
		{
			return -1;
		}
		return season.EndTurn;
	}

	/// <summary>
	/// Earliest turn an empire should expect the season. It starts from EstimatedStartTurn E,
	/// widens by the empire's MaximumSeasonPredictabilityError e, shifts so the window still holds
	/// the real StartTurn S, and never goes earlier than the current turn. Example: E=20, e=3,
	/// S=25, turn 10: E-e=17 is not past 25, gap=25-23=2, result max(19,10)=19. With S=18 the gap
	/// is -5 and the result is 17.
	/// </summary>
	int ISeasonService.GetEstimatedSeasonMinimumStartTurn(Season season, Empire empire)
	{
		if (season == null)
		{
			return -1;
		}
		if (empire == null)
		{
			return -1;
		}

		int maximumSeasonPredictabilityError = (int)empire.GetPropertyValue(SimulationProperties.MaximumSeasonPredictabilityError);
		int estimatedSeasonMinimumStartTurn = season.EstimatedStartTurn + maximumSeasonPredictabilityError;
		int estimatedSeasonMaximumStartTurn = season.EstimatedStartTurn - maximumSeasonPredictabilityError;
		if (estimatedSeasonMaximumStartTurn > season.StartTurn)
		{
			return season.StartTurn;
		}
		int gap = season.StartTurn - estimatedSeasonMinimumStartTurn;
		if (gap > 0)
		{
			return Math.Max(estimatedSeasonMaximumStartTurn + gap, this.Game.Turn);
		}
		else
		{
			return Math.Max(estimatedSeasonMaximumStartTurn, this.Game.Turn);
		}
	}

	/// <summary>
	/// Latest-turn counterpart. If S lies beyond E+e, it returns S itself; otherwise it returns
	/// E+e, pulled down when S lies before E-e. Example with E=20, e=3: S=25 gives 25, S=18 gives
	/// 23, and S=15 gives gap -2 and a result of 21. Before the current-turn clamp, the two getters
	/// form a 2e-wide window around S.
	/// </summary>
	int ISeasonService.GetEstimatedSeasonMaximumStartTurn(Season season, Empire empire)
	{
		if (season == null)
		{
			return -1;
		}
		if (empire == null)
		{
			return -1;
		}

		int maximumSeasonPredictabilityError = (int)empire.GetPropertyValue(SimulationProperties.MaximumSeasonPredictabilityError);
		int estimatedSeasonMinimumStartTurn = season.EstimatedStartTurn + maximumSeasonPredictabilityError;
		int estimatedSeasonMaximumStartTurn = season.EstimatedStartTurn - maximumSeasonPredictabilityError;
		if (estimatedSeasonMinimumStartTurn < season.StartTurn)
		{
			return season.StartTurn;
		}
		int gap = season.StartTurn - estimatedSeasonMaximumStartTurn;
		if (gap < 0)
		{
			return estimatedSeasonMinimumStartTurn + gap;
		}
		else
		{
			return estimatedSeasonMinimumStartTurn;
		}
	}

	bool ISeasonService.HasBeenInitialized()
	{
		return this.initialBrodcastDone;
	}

	/// <summary>
	/// Returns null before the first season is picked (index -1) and after Releasing empties the
	/// array.
	/// </summary>
	Season ISeasonService.GetCurrentSeason()
	{
		if (this.currentSeasonIndex < 0 || this.currentSeasonIndex >= this.seasons.Length)
		{
			return null;
		}
		return this.seasons[this.currentSeasonIndex];
	}

	/// <summary>
	/// Resolves the FollowingSeason name through GetSeasonByName, so a name that matches no
	/// definition also gives null.
	/// </summary>
	Season ISeasonService.GetFollowingSeason(Season season)
	{
		if (season == null)
		{
			return null;
		}
		if (string.IsNullOrEmpty(season.SeasonDefinition.FollowingSeason))
		{
			return null;
		}
		return ((ISeasonService)this).GetSeasonByName(season.SeasonDefinition.FollowingSeason);
	}

	Season ISeasonService.GetNextSeason()
	{
		ISeasonService seasonService = this;
		Season currentSeason = seasonService.GetCurrentSeason();
		if (currentSeason == null)
		{
			return null;
		}
		return seasonService.GetFollowingSeason(currentSeason);
	}

	/// <summary>
	/// Returns the first season whose definition Name equals seasonName, or null.
	/// </summary>
	Season ISeasonService.GetSeasonByName(string seasonName)
	{
		Season season = this.seasons.FirstOrDefault((Season match) => match.SeasonDefinition.Name == seasonName);
		if (season == null)
		{
			return null;
		}

		return season;
	}

	/// <summary>
	/// Has no effect while no season is current, since ChangeSeason needs an old season to replace.
	/// </summary>
	void ISeasonService.ForceCurrentSeason(Season season)
	{
		if (season == null)
		{
			return;
		}
		this.ChangeSeason(season);
	}

	/// <summary>
	/// Compares references, so only a Season instance from this manager's own array can match.
	/// </summary>
	bool ISeasonService.IsCurrentSeason(Season season)
	{
		ISeasonService seasonService = this;
		Season currentSeason = seasonService.GetCurrentSeason();
		if (currentSeason == null)
		{
			return false;
		}
		return season == currentSeason;
	}

	#endregion

	#region IXmlSerializable Implementation

	/// <summary>
	/// Fills the Season objects Ignite already created, matching them by position, with the four
	/// turn values WriteXml wrote, then restores the index. The definitions come from the database,
	/// so the database order must match the order used when saving.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();

		int seasonCount = int.Parse(reader.GetAttribute("Count"));
		reader.ReadStartElement("Seasons");
		for (int i = 0; i < seasons.Length; i++)
		{
			reader.ReadStartElement("Season");
			Season season = this.seasons[i];
			season.StartTurn = int.Parse(reader.ReadElementString("StartTurn"));
			season.EstimatedStartTurn = int.Parse(reader.ReadElementString("EstimatedStartTurn"));
			season.CurrentDuration = int.Parse(reader.ReadElementString("CurrentDuration"));
			season.EndTurn = int.Parse(reader.ReadElementString("EndTurn"));
			reader.ReadEndElement("Season");
		}
		reader.ReadEndElement("Seasons");

		this.currentSeasonIndex = int.Parse(reader.ReadElementString("CurrentSeasonIndex"));
	}

	/// <summary>
	/// Writes only per-season turn data and the current index, in array order. A saved index of -1
	/// makes the next OnBeginTurn start a fresh schedule.
	/// </summary>
	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
		writer.WriteStartElement("Seasons");
		writer.WriteAttributeString<int>("Count", this.seasons.Length);
		for (int i = 0; i < this.seasons.Length; i++)
		{
			Season season = this.seasons[i];
			writer.WriteStartElement("Season");
			writer.WriteElementString<int>("StartTurn", season.StartTurn);
			writer.WriteElementString<int>("EstimatedStartTurn", season.EstimatedStartTurn);
			writer.WriteElementString<int>("CurrentDuration", season.CurrentDuration);
			writer.WriteElementString<int>("EndTurn", season.EndTurn);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();

		writer.WriteElementString<int>("CurrentSeasonIndex", this.currentSeasonIndex);
	}

	#endregion

	/// <summary>
	/// Registers this object as ISeasonService and reads three registry settings. The starting
	/// season name defaults to Summer when missing or empty, the infinite season name defaults to
	/// empty, and its starting turn defaults to 275.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ISeasonService>(this);
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			this.game = (gameService.Game as Game);
		}
		this.eventService = Services.GetService<IEventService>();

		this.startingSeasonName = Runtime.Registry.GetValue<string>("Gameplay/Ancillaries/Season/StartingSeason", "Summer");
		if (string.IsNullOrEmpty(this.startingSeasonName))
		{
			this.startingSeasonName = "Summer";
		}

		this.infiniteSeasonDefinitionName = Runtime.Registry.GetValue<string>("Gameplay/Ancillaries/Season/InfiniteSeasonDefinitionName", string.Empty);
		this.infiniteSeasonStartingTurn = Runtime.Registry.GetValue<int>("Gameplay/Ancillaries/Season/InfiniteSeasonStartingTurn", 275);
	}
	
	/// <summary>
	/// Rebuilds the schedule from the SeasonDefinition database, one Season per definition, resets
	/// the index to -1 and clears the broadcast flag. Without that database, seasons stays null.
	/// </summary>
	public override IEnumerator Ignite(IServiceContainer serviceContainer)
	{
		yield return base.Ignite(serviceContainer);
		this.seasons = null;
		this.currentSeasonIndex = -1;
		this.initialBrodcastDone = false;

		IDatabase<SeasonDefinition> seasonDatabase = Databases.GetDatabase<SeasonDefinition>(false);
		if (seasonDatabase != null)
		{
			List<string> alreadyRegisteredAsFollowingSeason = new List<string>();
			SeasonDefinition[] seasonDefinitions = seasonDatabase.GetValues();
			this.seasons = new Season[seasonDefinitions.Length];
			int seasonIndex = 0;
			while (seasonIndex < seasonDefinitions.Length)
			{
				this.seasons[seasonIndex] = new Season(seasonDefinitions[seasonIndex]);
				string followingSeason = seasonDefinitions[seasonIndex].FollowingSeason;
				if (!string.IsNullOrEmpty(followingSeason))
				{
					if (!alreadyRegisteredAsFollowingSeason.Contains(followingSeason))
					{
						alreadyRegisteredAsFollowingSeason.Add(followingSeason);
					}
				}
				seasonIndex++;
			}
		}
		this.simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
	}

	/// <summary>
	/// Runs once per turn in one of three states: no season chosen yet, a season known but never
	/// broadcast (for example after ReadXml restored an index), or normal running.
	/// </summary>
	public void OnBeginTurn()
	{
		ISeasonService seasonService = this;
		Season season = null;
		// New game: the starting season begins this turn and gets its estimate, its successors are
		// dated from it, and the schedule is broadcast with no old season.
		if (this.currentSeasonIndex == -1)
		{
			Season startingSeason = this.GetStartingSeason();
			this.currentSeasonIndex = Array.IndexOf(this.seasons, startingSeason);
			startingSeason.StartTurn = game.Turn;
			this.ComputeSeasonEstimatedStartTurn(startingSeason);
			this.UpdateSeasonInfo(startingSeason);
			this.BroadcastSeasonChange(startingSeason, null);
			this.initialBrodcastDone = true;
		}
		else if (!this.initialBrodcastDone)
		{
			// Re-announces the restored current season once, without recomputing any turns.
			season = seasonService.GetCurrentSeason();
			if (season != null)
			{
				BroadcastSeasonChange(season, null);
				this.initialBrodcastDone = true;
			}
		}
		else
		{
			// From the configured turn onward, the infinite season replaces whatever season is
			// running; the IsCurrentSeason check keeps it from being forced again every turn.
			if (!string.IsNullOrEmpty(infiniteSeasonDefinitionName))
			{
				Season infiniteSeason = seasonService.GetSeasonByName(infiniteSeasonDefinitionName);
				if (infiniteSeason != null && !seasonService.IsCurrentSeason(infiniteSeason) && this.Game.Turn >= infiniteSeasonStartingTurn)
				{
					seasonService.ForceCurrentSeason(infiniteSeason);
				}
			}
			season = seasonService.GetCurrentSeason();
			// A season ends at the start of its EndTurn, so EndTurn 40 switches at turn 40. With
			// no following season, the current one simply continues.
			if (season != null && game.Turn >= season.EndTurn)
			{
				Season nextSeason = seasonService.GetNextSeason();
				if (nextSeason != null)
				{
					ChangeSeason(nextSeason);
				}
			}
		}
	}

	/// <summary>
	/// Applies a schedule received as packed seasons. Turn values are copied by array position, and
	/// the entry whose Name equals currentSeasonName becomes current. Only then are descriptors and
	/// tags swapped and the change event sent; if no entry matches, only the turn copy happens.
	/// </summary>
	public void OverrideSeasonSettings(OrderChangeSeason.PackedSeason[] updatedSeasons, string currentSeasonName, string oldSeasonName)
	{
		// Set before the null checks, so any override, even an empty one, ends OnBeginTurn's
		// initial broadcast states.
		this.initialBrodcastDone = true;
		Season oldSeason = null;
		Season currentSeason = null;
		if (updatedSeasons == null || this.seasons == null)
		{
			return;
		}
		// Extra entries on either side are ignored rather than read out of range.
		int count = Math.Min(updatedSeasons.Length, this.seasons.Length);
		for (int i = 0; i < count; i++)
		{
			this.seasons[i].StartTurn = updatedSeasons[i].StartTurn;
			this.seasons[i].EstimatedStartTurn = updatedSeasons[i].EstimatedStartTurn;
			this.seasons[i].CurrentDuration = updatedSeasons[i].CurrentDuration;
			this.seasons[i].EndTurn = updatedSeasons[i].EndTurn;			
			if (updatedSeasons[i].Name == currentSeasonName)
			{
				// With an empty oldSeasonName, oldSeason stays null, which UpdateDescriptors and
				// the event treat as a first assignment.
				if (!string.IsNullOrEmpty(oldSeasonName))
				{
					oldSeason = this.seasons.FirstOrDefault((Season match) => match.SeasonDefinition.Name == oldSeasonName);
				}
				this.currentSeasonIndex = i;
				currentSeason = this.seasons[this.currentSeasonIndex];
			}
		}
		if (currentSeason == null)
		{
			return;
		}
		this.UpdateDescriptors(oldSeason, currentSeason);
		this.SendSeasonChangeEvent(oldSeason, currentSeason);
	}

	/// <summary>
	/// Posts one OrderChangeSeason holding the whole schedule through the first major,
	/// human-controlled empire that has a server player controller. AI and minor empires are
	/// skipped, and if none qualifies no order is sent.
	/// </summary>
	protected void BroadcastSeasonChange(Season newSeason, Season oldSeason)
	{
		bool order = false;		
		for (int i = 0; i < this.Game.Empires.Length; i++)
		{
			Empire emp = game.Empires[i];
			if (emp == null || emp.PlayerControllers.Server == null || !(emp is MajorEmpire) || emp.IsControlledByAI)
			{
				continue;
			}
			if (order)
			{
				continue;
			}
			string oldSeasonName = string.Empty;
			if (oldSeason != null)
			{
				oldSeasonName = oldSeason.SeasonDefinition.Name;
			}
			// An empty old name marks the first broadcast of a game.
			OrderChangeSeason orderChangeSeason = new OrderChangeSeason(this.seasons, newSeason.SeasonDefinition.Name, oldSeasonName);
			emp.PlayerControllers.Server.PostOrder(orderChangeSeason);
			order = true;
		}
	}

	/// <summary>
	/// Points the index at newSeason, redates the schedule from it and broadcasts. Descriptors,
	/// tags and events are left to OverrideSeasonSettings.
	/// </summary>
	protected void ChangeSeason(Season newSeason)
	{
		ISeasonService seasonService = this;
		Season oldSeason = seasonService.GetCurrentSeason();
		if (oldSeason == null)
		{
			return;
		}
		Season currentSeason = oldSeason;
		// Array.IndexOf gives -1 for a season not in the array, which GetCurrentSeason then
		// reports as null.
		this.currentSeasonIndex = Array.IndexOf(this.seasons, newSeason);
		// If newSeason's start was already dated to this turn, its successors are already dated
		// too. In that case only the season leading back into it in the cycle is redated.
		if (newSeason.StartTurn != game.Turn)
		{
			newSeason.StartTurn = game.Turn;
			UpdateSeasonInfo(newSeason);
		}
		else
		{
			UpdateLastSeasonInfo();
		}
		BroadcastSeasonChange(newSeason, currentSeason);
	}

	/// <summary>
	/// An empty array, not null, keeps GetCurrentSeason's bounds check returning null after
	/// release.
	/// </summary>
	protected override void Releasing()
	{
		base.Releasing();
		this.seasons = new Season[0];
		this.game = null;
		this.simulationDescriptorDatabase = null;
		this.eventService = null;
	}

	/// <summary>
	/// Dates the chain forward from season: each following season starts at the previous one's
	/// EndTurn and gets a fresh estimate. It recurses until the chain ends or loops back to the
	/// current season. Example: a current season with EndTurn 40 gives its follower StartTurn 40,
	/// and that follower's EndTurn then dates the next one.
	/// </summary>
	protected void UpdateSeasonInfo(Season season)
	{
		ISeasonService seasonService = this;
		Season currentSeason = seasonService.GetCurrentSeason();
		if (currentSeason == null)
		{
			return;
		}
		Season followingSeason = seasonService.GetFollowingSeason(season);
		if (followingSeason != null && followingSeason != currentSeason)
		{
			followingSeason.StartTurn = season.EndTurn;
			this.ComputeSeasonEstimatedStartTurn(followingSeason);
			this.UpdateSeasonInfo(followingSeason);
		}
	}

	/// <summary>
	/// Walks from the current season to the season whose follower is the current one again, then
	/// sets that season's start to its predecessor's EndTurn. Example: in a cycle of Summer and
	/// Winter with Summer current, Winter starts at Summer's EndTurn. A chain that ends instead of
	/// looping back, or a season that follows itself, is left unchanged.
	/// </summary>
	protected void UpdateLastSeasonInfo()
	{
		ISeasonService seasonService = this;
		Season currentSeason = seasonService.GetCurrentSeason();
		if (currentSeason == null)
		{
			return;
		}
		Season pre = null;
		Season prev = currentSeason;
		Season follow = seasonService.GetFollowingSeason(currentSeason);
		while (follow != null && follow != currentSeason)
		{
			pre = prev;
			prev = follow;
			follow = seasonService.GetFollowingSeason(prev);
		}
		if (pre != null && follow != null && follow == currentSeason)
		{
			prev.StartTurn = pre.EndTurn;
			this.ComputeSeasonEstimatedStartTurn(prev);
		}
	}

	protected void ComputeSeasonEstimatedStartTurn(Season season)
	{
		// Takes the largest error among all empires; starting from 0 means negative property
		// values leave it at 0.
		int maximumSeasonPredictabilityError = 0;
		if (this.Game.Empires != null)
		{
			for (int i = 0; i < game.Empires.Length; i++)
			{
				Empire empire = game.Empires[i];
				int maxSeasonPredictabilityError = (int)empire.GetPropertyValue(SimulationProperties.MaximumSeasonPredictabilityError);
				if (maxSeasonPredictabilityError > maximumSeasonPredictabilityError)
				{
					maximumSeasonPredictabilityError = maxSeasonPredictabilityError;
				}
			}
		}
		System.Random random = SeasonManager.estimateRandom;
		// The offset lies in [-error, error - 1]. An error of 0 gives Next(0), which returns 0, so
		// the estimate equals the real start. A shared unseeded Random is used, so the
		// result varies between machines, and only the broadcasting side should compute it.
		int offset = random.Next(maximumSeasonPredictabilityError * 2) - maximumSeasonPredictabilityError;
		season.EstimatedStartTurn = season.StartTurn + offset;
	}

	/// <summary>
	/// Matches on SeasonDefinition.SeasonName, not the Name that GetSeasonByName uses; returns null
	/// when no definition carries the registry value.
	/// </summary>
	protected Season GetStartingSeason()
	{
		return this.seasons.FirstOrDefault((Season match) => match.SeasonDefinition.SeasonName == this.startingSeasonName);
	}

	/// <summary>
	/// Raises the SeasonChange event, then notifies the event service for the active player's
	/// empire; the second step is skipped when there is no active player controller or empire.
	/// </summary>
	protected void SendSeasonChangeEvent(Season oldSeason, Season newSeason)
	{
		if (SeasonChange != null)
		{
			this.SeasonChange(this, new SeasonChangeEventArgs(oldSeason, newSeason));
		}
		if (this.eventService != null)
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = ((Cyrotor.Unity.Framework.IServiceProvider)this.Game.Services).GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null)
			{
				// A null old season marks the first assignment of a season.
				bool isSeasonInitialization = oldSeason == null;
				eventService.Notify(new EventSeasonChange(newSeason, isSeasonInitialization, playerControllerRepositoryService.ActivePlayerController.Empire as global::Empire));
			}
		}
	}

	/// <summary>
	/// For every empire, removes the old season's simulation descriptors and adds the new season's.
	/// It then refreshes the empire, every unit in its garrisons, and each army, marking army line
	/// of sight dirty so the changed properties take effect. Global tags are swapped afterwards.
	/// </summary>
	protected void UpdateDescriptors(Season oldSeason, Season newSeason)
	{
		for (int i = 0; i < this.Game.Empires.Length; i++)
		{
			Empire empire = this.Game.Empires[i];
			if (oldSeason != null)
			{
				List<SimulationDescriptorReference> oldSimulationDescriptors = oldSeason.SeasonDefinition.GetSimulationDescriptorReferences(empire);
				if (oldSimulationDescriptors != null)
				{
					for (int j = 0; j < oldSimulationDescriptors.Count; j++)
					{
						SimulationDescriptor oldSimulationDescriptor;
						if (this.simulationDescriptorDatabase.TryGetValue(oldSimulationDescriptors[j], out oldSimulationDescriptor))
						{
							empire.RemoveDescriptor(oldSimulationDescriptor);
						}
					}
				}
			}
			List<SimulationDescriptorReference> newSimulationDescriptors = newSeason.SeasonDefinition.GetSimulationDescriptorReferences(empire);
			if (newSimulationDescriptors != null)
			{
				for (int j = 0; j < newSimulationDescriptors.Count; j++)
				{
					SimulationDescriptor descriptor;
					// The name check runs after the old season's descriptors are removed, so a
					// descriptor both seasons share is added back, while one the empire already
					// holds is not added twice.
					if (this.simulationDescriptorDatabase.TryGetValue(newSimulationDescriptors[j], out descriptor) && !empire.GetDescriptors().Any((SimulationDescriptor match) => match.Name == descriptor.Name))
					{
						empire.AddDescriptor(descriptor, false);
					}
				}
			}
			empire.Refresh(false);
			DepartmentOfEducation departmentOfEducation = empire.GetAgency<global::DepartmentOfEducation>();
			if (departmentOfEducation != null)
			{
				IEnumerable<IGarrison> garrisons = departmentOfEducation.GetGarrisons();
				foreach (IGarrison garrison in garrisons)
				{
					Army army = garrison as Army;
					if (army != null)
					{
						army.LineOfSightDirty = true;
					}
					foreach (Unit unit in garrison.Units)
					{
						unit.Refresh(false);
					}
					if (army != null)
					{
						army.Refresh(false);
					}
				}
			}
		}
		// Old tags are removed before new ones are added, so a tag that both seasons list stays
		// present.
		if (oldSeason != null)
		{
			string[] oldGlobalTags = oldSeason.SeasonDefinition.SimulationGlobalTags;
			SimulationGlobal.RemoveGlobalTags(oldGlobalTags);
		}
		string[] newGlobalTags = newSeason.SeasonDefinition.SimulationGlobalTags;
		SimulationGlobal.AddGlobalTags(newGlobalTags);
	}
}
