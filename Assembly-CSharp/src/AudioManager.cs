/*
 * Adds game-driven music to the base audio manager: battle music that follows the encounter under
 * the cursor, ambiance events whose layers track what the world view shows, ambiance music picked
 * by season, and a faction theme. BindServices hooks the game, cursor and event services. A game
 * Set then wires the world view technique, the encounter repository and the season service, and
 * Releasing unhooks them and stops every layered event not named MenuMusicName. Cursor and
 * encounter callbacks move currentFocusedEncounterGuid, which StartBattleMusic, UnFocusBattleMusic
 * and Update read to decide which battle event holds slot 0. Each frame, LateUpdate feeds screen
 * statistics and camera elevation into the ambiance layers.
 */
#region Usings

using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;

using UnityEngine;
using Application = Cyrotor.Unity.Framework.Application;
using Events = Cyrotor.Unity.Event;
using Diagnostics = Cyrotor.Diagnostics;
using Audios = Cyrotor.Unity.Audio;

#endregion

[Diagnostics.Tag("Audio")]
[Serializable]
public class AudioManager : Cyrotor.Unity.Audio.AudioManager, IAudioLayeredMusicService
{
    /// <summary>
    /// Layer names that LateUpdate writes on every tracked ambiance event each frame.
    /// </summary>
    private static class LayerNames
    {
        public static StaticString Elevation = "Elevation";
        public static StaticString Panoramic = "Panoramic";
        public static StaticString ScreenOccupation = "ScreenOccupation";
    }

    /// <summary>
    /// Holds per-ambiance values. LateUpdate computes them in its first pass and reads them in its
    /// second; Definition supplies the event name and the statistic names.
    /// </summary>
    private class LayeredAmbiance
    {
        public LayeredAmbiance(LayeredAmbianceDefinition definition)
        {
            this.Definition = definition;
        }

        /// <summary>
        /// Sum of the occupation of the definition's statistics, before it is scaled against the
        /// largest sum across ambiances.
        /// </summary>
        public float OccupationPercent;
        public float Panoramic;
        public LayeredAmbianceDefinition Definition;
    }
	/// <summary>
	/// Every ambiance music play uses this one event name, so StopAmbianceMusic can stop whichever
	/// definition PlayAmbianceMusic chose.
	/// </summary>
	private const string LayeredMusicAmbianceName = "AmbianceMusic";

	private LayeredBattleMusicDefinition battleMusicDefinition;
	/// <summary>
	/// InitBattleMusicSystem gives this array two slots. Slot 0 holds the focused battle event at
	/// priority 0. The last slot holds the previous event at int.MaxValue priority, until Update
	/// stops it once its volume layer reaches zero.
	/// </summary>
	private Audios.LayeredEvent[] battleMusicEvents;
	private StaticString battleMusicReference = "BattleMusic";
	/// <summary>
	/// GameEntityGUID.Zero means no encounter is focused. The battle music methods ignore calls for
	/// any encounter other than this one.
	/// </summary>
	private GameEntityGUID currentFocusedEncounterGuid;
	private IEncounterRepositoryService encounterRepositoryService;

	private StaticString eventLayerTimelineName = "Timeline";
	/// <summary>
	/// Suffix that gives each newly played battle event a distinct name: the first ends in #0, the
	/// next in #1.
	/// </summary>
	private int nextMusicIndex;
	/// <summary>
	/// Timeline values used until the battle music definition is loaded. StartBattleMusic then
	/// replaces both with the definition's thresholds.
	/// </summary>
	private float timelineLayerBattleValue = 2.1f;
	private float timelineLayerDeploymentValue;
    private readonly System.Collections.Generic.List<LayeredAmbiance> ambianceEvents=new System.Collections.Generic.List<LayeredAmbiance>();
	/// <summary>
	/// LateUpdate ramps this between 0 and 1 at one unit per AmbianceVolumeChangeDuration seconds.
	/// It moves down while the current screen enables the menu layer and up otherwise.
	/// </summary>
	private float currentAmbianceVolume = 1f;
    private const float AmbianceVolumeChangeDuration = 1f;
    private const float MenuLayerDisabledValue = 0f;
    private const float MenuLayerEnabledValue = 1f;
    private const float FightLayerDisabledValue = 0f;
    private const float FightLayerEnabledValue = 1f;
    private StaticString eventLayerMenuName = "Menu";
    private StaticString eventLayerFightName = "Fight";
	private IWorldViewStatisticsService worldViewStatisticsService;
	private IWorldViewCameraController worldViewCameraController;
	private ISeasonService seasonService;

    public AudioManager()
    {
        this.ambianceEvents = new System.Collections.Generic.List<LayeredAmbiance>();
        this.currentAmbianceVolume = 1f;
        this.eventLayerMenuName = "Menu";
        this.eventLayerFightName = "Fight";
        this.battleMusicReference = "BattleMusic";
        this.eventLayerTimelineName = "Timeline";
        this.timelineLayerBattleValue = 2.1f;
    }

	private void BattleInProgress(GameEntityGUID encounterGuid)
	{
		if (this.currentFocusedEncounterGuid != encounterGuid)
			return;

		Audios.LayeredEvent ev = this.battleMusicEvents[0];
		ev.KeyOff();
	}

	/// <summary>
	/// Moving onto a different encounter cursor first releases the old focus (only if the last
	/// cursor was an encounter cursor) and then focuses the new encounter. Leaving encounter
	/// cursors altogether releases the focus. Staying on the same encounter changes nothing.
	/// </summary>
	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs args)
	{
		var lastCursor = args.LastCursor as EncounterWorldCursor;
		var cursor = args.CurrentCursor as EncounterWorldCursor;

		if (cursor != null)
		{
			if (this.currentFocusedEncounterGuid != cursor.Encounter.GUID)
			{
				if (lastCursor != null)
					UnFocusBattleMusic(this.currentFocusedEncounterGuid);

				FocusBattleMusic(cursor.Encounter.GUID, cursor.Encounter.EncounterState);
			}
		}
		else if (lastCursor != null)
			UnFocusBattleMusic(this.currentFocusedEncounterGuid);
	}

	/// <summary>
	/// Only encounters subscribed by the repository handler reach this method. StartBattleMusic
	/// ignores the Deployment call unless this encounter is already focused. An ended or invalid
	/// encounter loses focus, and this handler then unsubscribes itself.
	/// </summary>
	private void EncounterEntity_EncounterStateChange(object sender, EncounterStateChangeEventArgs args)
	{
		switch (args.EncounterState)
		{
			case EncounterState.Deployment:
				StartBattleMusic(args.Encounter.GUID, this.timelineLayerDeploymentValue);
				break;
			case EncounterState.BattleIsPending:
				break;
			case EncounterState.BattleIsInProgress:
				break;
			case EncounterState.BattleIsReporting:
				break;
			case EncounterState.Invalid:
			case EncounterState.BattleHasEnded:
				UnFocusBattleMusic(args.Encounter.GUID);

				args.Encounter.EncounterStateChange -= EncounterEntity_EncounterStateChange;
				break;
		}
	}

	private void EncounterRepositoryService_EncounterRepositoryChange(object sender,
		EncounterRepositoryChangeEventArgs args)
	{
		switch (args.Action)
		{
			case EncounterRepositoryChangeAction.Add:
				Encounter encounter;
				if (this.encounterRepositoryService.TryGetValue(args.EncounterGUID, out encounter))
				{
					// Instant and simulated encounters are not subscribed, so their state changes
					// start no battle music.
					if (encounter.OrderCreateEncounter.Instant == false && encounter.OrderCreateEncounter.Simulated == false)
						encounter.EncounterStateChange += EncounterEntity_EncounterStateChange;
				}
				break;
			case EncounterRepositoryChangeAction.Remove:
				break;
			case EncounterRepositoryChangeAction.Clear:
				break;
			case EncounterRepositoryChangeAction.Undefined:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// The focus is recorded before the lookup, because StartBattleMusic only accepts the focused
	/// encounter; an unknown guid resets the focus to Zero. Deployment and the pending or
	/// in-progress states subscribe to contender changes, start battle music at the matching
	/// timeline value and set the Fight layer. The other states only record the focus.
	/// </summary>
	private void FocusBattleMusic(GameEntityGUID encounterGuid, EncounterState encounterState)
	{
		if (this.currentFocusedEncounterGuid == encounterGuid)
			return;

		this.currentFocusedEncounterGuid = encounterGuid;
		Encounter encounter;

		if (this.encounterRepositoryService.TryGetValue(encounterGuid, out encounter) == false)
		{
			this.currentFocusedEncounterGuid = GameEntityGUID.Zero;
			return;
		}

		switch (encounterState)
		{
			case EncounterState.Deployment:
				encounter.ContenderStateChange += Encounter_ContenderStateChange;
				StartBattleMusic(encounterGuid, this.timelineLayerDeploymentValue);
				this.UpdateFightParameter();
				break;
			case EncounterState.BattleIsPending:
			case EncounterState.BattleIsInProgress:
				encounter.ContenderStateChange += Encounter_ContenderStateChange; 
				StartBattleMusic(encounterGuid, this.timelineLayerBattleValue);
				this.UpdateFightParameter();
				break;
			case EncounterState.Invalid:
			case EncounterState.BattleIsReporting:
			case EncounterState.BattleHasEnded:
				break;
		}
	}

	/// <summary>
	/// Subscribed only while its encounter is focused. It recomputes the Fight layer on each
	/// contender state change.
	/// </summary>
	private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
	{
		this.UpdateFightParameter();
	}

	/// <summary>
	/// The Fight layer is 1 only when no contender is in TargetingPhaseInProgress or Deployment.
	/// For example, one contender still deploying keeps it at 0, and an encounter with no
	/// contenders gives 1. Nothing is set without a known focused encounter or an event in slot 0.
	/// </summary>
	private void UpdateFightParameter()
	{
		Encounter encounter;
		if (this.encounterRepositoryService.TryGetValue(this.currentFocusedEncounterGuid, out encounter) == false)
			return;
		bool fight = true;
		for (int i = 0; i < encounter.Contenders.Count; i++)
		{
			var contender = encounter.Contenders[i];

			if (contender.ContenderState == ContenderState.TargetingPhaseInProgress
				|| contender.ContenderState == ContenderState.Deployment)
			{
				fight = false;
				break;
			}
		}

		if (this.battleMusicEvents[0] != null)
			this.battleMusicEvents[0].SetLayerValue(eventLayerFightName, fight ? FightLayerEnabledValue : FightLayerDisabledValue);
	}

	/// <summary>
	/// Clears the focus and gives the battle event array two slots, so Length - 1 is slot 1 in
	/// StartBattleMusic.
	/// </summary>
	private void InitBattleMusicSystem()
	{
		this.currentFocusedEncounterGuid = GameEntityGUID.Zero;
		int maximumTracksPlaying = 2;
		this.battleMusicEvents = new Cyrotor.Unity.Audio.LayeredEvent[maximumTracksPlaying];
	}

	/// <summary>
	/// Reuses the event in the last slot, or plays a new one if that slot is empty, then swaps it
	/// into slot 0. For example, with A in slot 0 and an empty last slot, a new event B is played
	/// and the array becomes [B, A]. Every event outside slot 0 drops to int.MaxValue priority and
	/// the chosen one rises to 0; then its Timeline layer is set.
	/// </summary>
	private void StartBattleMusic(GameEntityGUID encounterGuid, float timelineParameterValue = 0)
	{
		if (this.currentFocusedEncounterGuid != encounterGuid)
			return;

		LayeredEventDefinition definition = null;
		// The database lookup runs only while no definition is cached, so the thresholds are read
		// once.
		if (this.battleMusicDefinition == null && base.LayeredEventDatabase.TryGetValue(this.battleMusicReference, out definition))
		{
			this.battleMusicDefinition = definition as LayeredBattleMusicDefinition;
			this.timelineLayerDeploymentValue = this.battleMusicDefinition.TimelineDeploymentStartThresold;
			this.timelineLayerBattleValue = this.battleMusicDefinition.TimelineBattleStartThresold;
		}

		Audios.LayeredEvent firstAvailableEvent = this.battleMusicEvents[this.battleMusicEvents.Length - 1];
		if (firstAvailableEvent == null)
			firstAvailableEvent = PlayLayeredMusic(this.battleMusicDefinition, string.Format("{0}#{1}", this.battleMusicDefinition.Name, this.nextMusicIndex++), 0);

		var tempEvent = this.battleMusicEvents[0];
		this.battleMusicEvents[0] = firstAvailableEvent;
		this.battleMusicEvents[this.battleMusicEvents.Length - 1] = tempEvent;

		if (this.battleMusicEvents.Length > 1)
		{
			for (int i = 1; i < this.battleMusicEvents.Length; i++)
			{
				var audioEvent = this.battleMusicEvents[i];
				if (audioEvent == null)
					continue;

				base.SetLayeredMusicPriority(audioEvent, int.MaxValue);
			}
		}

		base.SetLayeredMusicPriority(firstAvailableEvent, 0);

		firstAvailableEvent.SetLayerValue(this.eventLayerTimelineName, timelineParameterValue);
	}

	/// <summary>
	/// Acts only for the focused, non-Zero encounter. It unsubscribes from contender changes,
	/// clears the focus and drops slot 0 to int.MaxValue priority, leaving that event in its slot.
	/// With the focus now Zero, Update may stop the event once its volume layer reaches zero.
	/// </summary>
	private void UnFocusBattleMusic(GameEntityGUID encounterGuid)
	{
		if (this.currentFocusedEncounterGuid != encounterGuid)
			return;

		if (this.currentFocusedEncounterGuid == GameEntityGUID.Zero)
			return;

		Encounter encounter;
		if (this.encounterRepositoryService.TryGetValue(encounterGuid, out encounter) == false)
		{
			this.currentFocusedEncounterGuid = GameEntityGUID.Zero;
			return;
		}

		encounter.ContenderStateChange -= Encounter_ContenderStateChange;

		this.currentFocusedEncounterGuid = GameEntityGUID.Zero;
		if (this.battleMusicEvents[0] == null)
			return;

		base.SetLayeredMusicPriority(this.battleMusicEvents[0], int.MaxValue);
	}

	/// <summary>
	/// Each yield waits for the base binding or for a service, so later steps run only after it
	/// completes. If the audio system did not initialize, nothing is registered or subscribed. The
	/// game and cursor services are awaited before their events are hooked.
	/// </summary>
	public override IEnumerator BindServices()
	{
		this.InitBattleMusicSystem();
		yield return base.BindServices();

		if (fmodSystemInitialized == false)
			yield break;

		Services.AddService<IAudioLayeredMusicService>(this);
		IGameService gameService = null;
		yield return base.BindService<IGameService>(service => gameService = service);
		gameService.GameChange += GameService_GameChange;

		ICursorService cursorService = null;
		yield return base.BindService<ICursorService>(service => cursorService = service);
		cursorService.CursorChanged += CursorService_CursorChanged;

		this.InitBattleMusicSystem();

        // The reverb preset is read from the registry and applied only when it is non-empty.
        var ambiantReverbPresetName = Application.Registry.GetValue<string>("Settings/Audio/AmbiantReverbPresetName", String.Empty);
        if (string.IsNullOrEmpty(ambiantReverbPresetName) == false)
        {
            base.SetAmbientReverb(ambiantReverbPresetName);
        }

        // The event service is looked up directly rather than awaited, and is hooked only if
        // found.
        var eventService = Services.GetService<IEventService>();

        if (eventService != null)
            eventService.EventRaise += EventServiceOnEventRaise;
	}

    /// <summary>
    /// Kick in ambiance music base on season prerequisites
    /// </summary>
    public void PlayAmbianceMusic()
	{		
		// Scans the database in order for ambiance music definitions. With no current season, the
		// first one plays and the scan ends. Otherwise each definition without prerequisites
		// plays, and the first whose prerequisites list the current season plays and ends the
		// scan. Every play uses the shared ambiance name and 10 as its third argument.
		Season currentSeason = null;
		if (this.seasonService != null && this.seasonService.HasBeenInitialized())
		{
			currentSeason = this.seasonService.GetCurrentSeason();
		}

		var database = base.LayeredEventDatabase.GetValues();
		if (database == null)
		{
			return;
		}

        for (int index = 0; index < database.Length; ++index)
        {
            var layeredMusicDefinition = database[index] as LayeredAmbianceMusicDefinition;
            if (layeredMusicDefinition == null)
            {
                continue;
            }

            if (currentSeason == null)
            {
                // If no season is found, play the first ambiance music
                PlayLayeredMusic(layeredMusicDefinition, LayeredMusicAmbianceName, 10);

                return;
            }

            if (layeredMusicDefinition.SeasonPrerequisites == null)
            {
                PlayLayeredMusic(layeredMusicDefinition, LayeredMusicAmbianceName, 10);
            }
            else
            {
                var currentSeasonName = currentSeason.SeasonDefinition.SeasonName;
                if (Array.Exists(layeredMusicDefinition.SeasonPrerequisites, match => match == currentSeasonName))
                {
                    PlayLayeredMusic(layeredMusicDefinition, LayeredMusicAmbianceName, 10);

                    return;
                }
            }        
        }
	}

    /// <summary>
    /// Stop Ambiance Music
    /// </summary>
    public void StopAmbianceMusic()
    {
        if(IsMusicPlaying(LayeredMusicAmbianceName)==false) return;

        StopMusic(LayeredMusicAmbianceName);
    }

    /// <summary>
    /// Until the audio system is initialized, the whole method returns early, base.LateUpdate
    /// included.
    /// </summary>
    protected override void LateUpdate()
	{
		if (!this.fmodSystemInitialized)
			return;

		// When the current screen is a GuiScreen, its EnableMenuAudioLayer sets the Menu layer on
		// every layered event and ramps the two ambiance categories. At 60 frames per second each
		// frame moves the volume by about 0.017, so a full fade takes one second.
		var currentScreen = Cyrotor.Unity.Gui.GuiScreen.CurrentScreen as GuiScreen;
	    if (currentScreen != null)
	    {
	        for (int i = 0; i < base.LayeredEvents.Count; i++)
	        {
	            var layeredEvent = base.LayeredEvents[i];
	            layeredEvent.SetLayerValue(this.eventLayerMenuName,
	                currentScreen.EnableMenuAudioLayer ? MenuLayerEnabledValue : MenuLayerDisabledValue);
	        }

	        var sign = currentScreen.EnableMenuAudioLayer ? -1f : 1f;

	        this.currentAmbianceVolume = Mathf.Clamp01(currentAmbianceVolume + sign*Time.deltaTime/AmbianceVolumeChangeDuration);

	        base.SetCategoryVolume("ambiance/3D", this.currentAmbianceVolume, 0);
	        base.SetCategoryVolume("ambiance/Environement", this.currentAmbianceVolume, 0);
	    }

		// First pass: an ambiance's occupation is the sum over those of its statistics that the
		// statistics service returns, and its panoramic value is weighted by each statistic's
		// share of that sum.
		var maximumOccupationPercent = 0f;

		for (int i = 0; i < this.ambianceEvents.Count; i++)
		{
			var layeredAmbiance = this.ambianceEvents[i];

			var definition = layeredAmbiance.Definition;

			var occupationPercent = 0.0f;

			if (definition.StatisticNames != null)
			{
				for (int s = 0; s < definition.StatisticNames.Length; s++)
				{
					var statName = definition.StatisticNames[s];

					var tempStat = this.worldViewStatisticsService.GetStatistics(statName);
					if (tempStat == null)
						continue;

					occupationPercent += tempStat.OccupationPercent;
				}
			}

            var panoramic = 0.0f;

			if (definition.StatisticNames != null)
			{
				for (int s = 0; s < definition.StatisticNames.Length; s++)
				{
					var statName = definition.StatisticNames[s];

					var tempStat = this.worldViewStatisticsService.GetStatistics(statName);
					if (tempStat == null)
						continue;

					// The panoramic value is a weighted average by occupation share. With shares
					// 0.2 and 0.6 and panoramic values 1 and 0, occupation is 0.8 and panoramic is
					// 0.25. If occupation is zero the panoramic value stays 0.
					if (occupationPercent > 0f)
						panoramic += (tempStat.OccupationPercent / occupationPercent) * tempStat.Panoramic;
				}
			}

			// Keeps the largest occupation across ambiances for the scaling in the second pass.
			maximumOccupationPercent = Mathf.Max(maximumOccupationPercent, occupationPercent);

			layeredAmbiance.OccupationPercent = occupationPercent;
			layeredAmbiance.Panoramic = panoramic;
		}

		// Elevation is 0 without a camera controller, for example before a game is set and after
		// it is released.
		var elevation = this.worldViewCameraController != null ? this.worldViewCameraController.Elevation : 0f;

		for (int i = 0; i < this.ambianceEvents.Count; i++)
		{
			var layeredAmbiance = this.ambianceEvents[i];
			var definition = layeredAmbiance.Definition;

			// Occupation is scaled so that the busiest ambiance reaches 1. For example 0.3 against
			// a maximum of 0.6 gives 0.5. A zero maximum gives 0.
			var screenOccupation = maximumOccupationPercent > 0f ? (layeredAmbiance.OccupationPercent/maximumOccupationPercent) : 0f;

			base.SetLayerValue(definition.Name, LayerNames.ScreenOccupation, screenOccupation);
            base.SetLayerValue(definition.Name, LayerNames.Panoramic, layeredAmbiance.Panoramic);
		    base.SetLayerValue(definition.Name, LayerNames.Elevation, elevation);
		}

		base.LateUpdate();
	}

    /// <summary>
    /// After the base update, this stops and clears each battle event whose volume layer is at or
    /// below zero. Slot 0 is exempt while an encounter is focused.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (this.fmodSystemInitialized == false || this.battleMusicEvents == null)
            return;

        for (int i = 0; i < battleMusicEvents.Length; i++)
        {
            var audioEvent = this.battleMusicEvents[i];
            if (audioEvent == null)
	            continue;

            // Keep the focused battle event playing
            if (i == 0 && currentFocusedEncounterGuid!=GameEntityGUID.Zero)
	            continue;

            if (audioEvent.GetLayerValue(eventLayerVolumeName) <= 0)
	        {
                StopMusic(audioEvent.Name);
                this.battleMusicEvents[i] = null;
	        }
        }
    }

    /// <summary>
    /// Both actions are skipped when no WorldView is found.
    /// </summary>
    private void GameService_GameChange(object sender, GameChangeEventArgs eventHandler)
	{
		// Set binds the game's services, Releasing drops them.
		var viewService = Services.GetService<IViewService>();
		var worldView = viewService.FindByType(typeof (WorldView)) as WorldView;

		if (worldView == null)
			return;

		if (eventHandler.Action == GameChangeAction.Set)
		{
			this.worldViewCameraController = worldView.CameraController as IWorldViewCameraController;

			// An already loaded technique is replayed as a Loaded change so the ambiances start
			// now; later changes arrive through the subscription.
			if (worldView.CurrentWorldViewTechnique != null)
				this.WorldView_WorldViewTechniqueChange(this,
					new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Loaded,
						worldView.CurrentWorldViewTechnique));

			worldView.WorldViewTechniqueChange += WorldView_WorldViewTechniqueChange;

			var game = eventHandler.Game;

			this.encounterRepositoryService = game.Services.GetService<IEncounterRepositoryService>();

			this.encounterRepositoryService.EncounterRepositoryChange +=
				EncounterRepositoryService_EncounterRepositoryChange;

            seasonService = eventHandler.Game.Services.GetService<ISeasonService>();

            seasonService.SeasonChange += this.SeasonService_SeasonChange;
		}
		else if (eventHandler.Action == GameChangeAction.Releasing)
		{
			// The Released change stops the ambiances and drops the statistics service before the
			// handler is unsubscribed.
			WorldView_WorldViewTechniqueChange(this,
				new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Released, null));
			worldView.WorldViewTechniqueChange -= WorldView_WorldViewTechniqueChange;
			// The game's music (faction theme, ambiance, battle) ends with it, so that the menu music is heard again.
			foreach (Audios.LayeredEvent music in base.LayeredEvents.FindAll(layeredEvent => layeredEvent.Name != MenuMusicName))
			{
				base.StopLayeredEvent(music.Name, false);
			}

			this.worldViewCameraController = null;

			if (encounterRepositoryService != null)
			{
				encounterRepositoryService.EncounterRepositoryChange -=
					EncounterRepositoryService_EncounterRepositoryChange;
				encounterRepositoryService = null;
			}

            if (seasonService != null)
            {
                seasonService.SeasonChange -= this.SeasonService_SeasonChange;
                seasonService = null;
            }
		}
	}

    /// <summary>
    /// Restarts ambiance music for the new season, starts the faction music too when the game is at
    /// turn 0, and then reconciles the ambiance events with the new season.
    /// </summary>
    void SeasonService_SeasonChange(object sender, SeasonChangeEventArgs e)
    {
        StopAmbianceMusic();

        var gameService = Services.GetService<IGameService>();

        Game game = gameService.Game as Game;

        if (game != null && game.Turn == 0)
        {
            StartFactionMusic();
        }

        PlayAmbianceMusic();

        UpdateAmbiances();
    }

    /// <summary>
    /// Starts the faction music only for a new-era event whose empire index matches the active
    /// player's empire. Other events are ignored.
    /// </summary>
    private void EventServiceOnEventRaise(object sender, Cyrotor.Unity.Event.EventRaiseEventArgs args)
    {
        var eventNewEra = args.RaisedEvent as EventNewEra;
        if (eventNewEra != null)
        {
            var gameService = Services.GetService<IGameService>();

            var playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

            Cyrotor.Unity.Game.Empire activeEmpire = playerControllerRepositoryService.ActivePlayerController != null ? playerControllerRepositoryService.ActivePlayerController.Empire : null;

            if (activeEmpire != null && eventNewEra.Empire.Index == activeEmpire.Index)
            {
                this.StartFactionMusic();
            }

            return;
        }
    }

    /// <summary>
    /// Builds the event name from the faction's affinity mapping name with every occurrence of
    /// AffinityMapping removed. For example, XAffinityMapping gives FactionMusicX, which is used as
    /// both the definition and the event name, with 5 as the third argument.
    /// </summary>
    private void StartFactionMusic()
    {
        var gameService = Services.GetService<IGameService>();

        if (gameService == null || gameService.Game == null)
            return;

        var playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
            return;

        var empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;

        var affinityMapping = empire.Faction.AffinityMapping;

        var factionString = affinityMapping.Name.ToString().Replace("AffinityMapping", string.Empty);

        var newString = string.Format("FactionMusic{0}", factionString);

        this.PlayLayeredMusic(newString, newString, 5);
    }

    /// <summary>
    /// Stops each tracked ambiance by its definition name, then empties the list so LateUpdate sees
    /// none.
    /// </summary>
    private void StopAmbiances()
	{
		for (int i = 0; i < this.ambianceEvents.Count; i++)
		{
			var definition = this.ambianceEvents[i].Definition;

			this.StopLayeredEvent(definition.Name, false);
		}

		this.ambianceEvents.Clear();
	}

	private void UpdateAmbiances()
	{
		// The first season is broadcast at the server's first turn, before the client's first turn shows the world
		// view and loads its technique: a run shows LateUpdate reading no statistics then. The ambiances start once
		// the technique is loaded (its Loaded change calls this again).
		if (this.worldViewStatisticsService == null)
			return;

        string seasonName = string.Empty;

        if (seasonService != null && seasonService.HasBeenInitialized())
	    {
            var season = seasonService.GetCurrentSeason();

            if (season != null)
            {
                seasonName = season.SeasonDefinition.SeasonName;
            }
        }
        else
        {
            // Silently wait for season to initialize
            return;
        }

        // Walks backwards so that RemoveAt skips no entry. Ambiances without prerequisites are
        // kept.
        for (int i = this.ambianceEvents.Count - 1; i >= 0; i--)
	    {
	        var definition = this.ambianceEvents[i].Definition;

	        if (definition.SeasonPrerequisites == null)
	            continue;

            if (Array.Exists(definition.SeasonPrerequisites, match => match == seasonName))
                continue;

            // Remove ambiance if its season prerequisite is not satisfied
            this.StopLayeredEvent(definition.Name, false);

            this.ambianceEvents.RemoveAt(i);
        }

        // Starts each ambiance definition not already tracked whose prerequisites are absent or
        // list the current season, and tracks it so LateUpdate updates its layers.
        var database = base.LayeredEventDatabase != null ? base.LayeredEventDatabase.GetValues() : null;
		if (database == null)
			return;

		for (int i = 0; i < database.Length; i++)
		{
			var definition = database[i] as LayeredAmbianceDefinition;
			if(definition==null)
				continue;

		    if (this.ambianceEvents.Exists(match => match.Definition == definition))
		        continue;

			if (definition.SeasonPrerequisites != null && Array.Exists(definition.SeasonPrerequisites, match => match == seasonName)==false )
				continue;

			this.PlayLayeredEvent(definition, definition.Name);
			this.ambianceEvents.Add(new LayeredAmbiance(definition));
		}
	}

	/// <summary>
	/// Any technique change first stops all ambiances and drops the statistics service. Only a
	/// non-null technique whose action is neither Released nor Releasing supplies a new service and
	/// restarts the ambiances.
	/// </summary>
	private void WorldView_WorldViewTechniqueChange(object sender, WorldViewTechniqueChangeEventArgs eventHandler)
	{
		this.StopAmbiances();

		this.worldViewStatisticsService = null;
		if (eventHandler.WorldViewTechnique != null &&
		    eventHandler.Action != WorldViewTechniqueChangeAction.Released &&
		    eventHandler.Action != WorldViewTechniqueChangeAction.Releasing)
		{
			this.worldViewStatisticsService =
				eventHandler.WorldViewTechnique.GetService<IWorldViewStatisticsService>();

			this.UpdateAmbiances();
		}
	}
}
