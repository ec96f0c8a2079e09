/*
 * Connects game events to notification popups for the local player and stores the player's
 * auto-popup preferences. BindServices lets the base bind first, fills the base's
 * event-name-to-popup-type map, loads each persisted flag through its property setter, then binds
 * the end-turn service, registers itself as IGuiNotificationSettingsService and subscribes to two
 * end-turn events. ParseEvent depends on the player controller repository that
 * GameService_GameChange sets when a game is set and clears when it is released, so empire
 * filtering only happens while a game is loaded. Popup types read the flags through the settings
 * service, as the hero level-up popup does in its constructor. Turn flow drives cleanup: an
 * end-turn request dismisses popups, and the finished-and-locked client state clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

/// <summary>
/// Maps game events to popup types, keeps only the local player's events, persists per-kind
/// auto-popup choices in the application registry, and clears popups at turn end.
/// </summary>
public class GuiNotificationManager : Cyrotor.Unity.Gui.GuiNotificationManager, IService, IGuiNotificationSettingsService
{
	/// <summary>
	/// Registry keys for the persisted auto-popup flags; renaming a key drops the stored choice and
	/// falls back to the default given at bind time.
	/// </summary>
	public static class Registers
	{
		/// <summary>
		/// Each key pairs with the AutoPopup property of the same suffix: that property's setter
		/// writes the key, and BindServices reads it back with a default when nothing is stored
		/// yet.
		/// </summary>
		public static StaticString AutoPopupNotificationBailiffReport = new StaticString("Settings/Notifications/NotificationsCategory/BailiffReport");

		public static StaticString AutoPopupNotificationBailiffWarning = new StaticString("Settings/Notifications/NotificationsCategory/BailiffWarning");

		public static StaticString AutoPopupNotificationConstructionEnded = new StaticString("Settings/Notifications/NotificationsCategory/ConstructionEnded");

		public static StaticString AutoPopupNotificationDiplomaticContractStateChange = new StaticString("Settings/Notifications/NotificationsCategory/DiplomaticContractStateChange");

		public static StaticString AutoPopupNotificationDiplomaticRelationStateChange = new StaticString("Settings/Notifications/NotificationsCategory/DiplomaticRelationStateChange");

		public static StaticString AutoPopupNotificationEmpireDefeat = new StaticString("Settings/Notifications/NotificationsCategory/EmpireDefeat");

		/// <summary>
		/// Used by the encounter flag, which BindServices loads with a default of true.
		/// </summary>
		public static StaticString AutoPopupNotificationEncounter = new StaticString("Settings/Notifications/NotificationsCategory/Encounter");

		public static StaticString AutoPopupNotificationInteractionComplete = new StaticString("Settings/Notifications/NotificationsCategory/InteractionComplete");

		public static StaticString AutoPopupNotificationHeroAvailable = new StaticString("Settings/Notifications/NotificationsCategory/HeroAvailable");

		public static StaticString AutoPopupNotificationHeroInjured = new StaticString("Settings/Notifications/NotificationsCategory/HeroInjured");

		public static StaticString AutoPopupNotificationHeroLevelUp = new StaticString("Settings/Notifications/NotificationsCategory/HeroLevelUp");

		public static StaticString AutoPopupNotificationHeroRecovered = new StaticString("Settings/Notifications/NotificationsCategory/HeroRecovered");

		public static StaticString AutoPopupNotificationMajorFactionDiscovery = new StaticString("Settings/Notifications/NotificationsCategory/MajorFactionDiscovery");

		public static StaticString AutoPopupNotificationMinorFactionDiscovery = new StaticString("Settings/Notifications/NotificationsCategory/MinorFactionDiscovery");

		public static StaticString AutoPopupNotificationNewEra = new StaticString("Settings/Notifications/NotificationsCategory/NewEra");

		public static StaticString AutoPopupNotificationPopulationModified = new StaticString("Settings/Notifications/NotificationsCategory/PopulationModified");

		/// <summary>
		/// A single Quest key backs one flag, while BindServices maps four quest events (begun,
		/// complete, failed, step changed) to four separate popup types.
		/// </summary>
		public static StaticString AutoPopupNotificationQuest = new StaticString("Settings/Notifications/NotificationsCategory/Quest");

		public static StaticString AutoPopupNotificationResourceTypeLuxuryDiscovered = new StaticString("Settings/Notifications/NotificationsCategory/ResourceTypeLuxuryDiscovered");

		public static StaticString AutoPopupNotificationResourceTypeStrategicDiscovered = new StaticString("Settings/Notifications/NotificationsCategory/ResourceTypeStrategicDiscovered");

		public static StaticString AutoPopupNotificationSeasonChange = new StaticString("Settings/Notifications/NotificationsCategory/SeasonChange");

		public static StaticString AutoPopupNotificationTechnologyEnded = new StaticString("Settings/Notifications/NotificationsCategory/TechnologyEnded");

		/// <summary>
		/// Twenty-two keys in all, matching the twenty-two properties and the twenty-two registry
		/// reads in BindServices.
		/// </summary>
		public static StaticString AutoPopupNotificationUnitLevelUp = new StaticString("Settings/Notifications/NotificationsCategory/UnitLevelUp");
	}

	/// <summary>
	/// Backing fields stay false until BindServices assigns the properties, so any read before
	/// binding finishes sees false rather than the stored choice.
	/// </summary>
	private bool autoPopupNotificationBailiffReport;

	private bool autoPopupNotificationBailiffWarning;

	private bool autoPopupNotificationConstructionEnded;

	private bool autoPopupNotificationDiplomaticContractStateChange;

	private bool autoPopupNotificationDiplomaticRelationStateChange;

	private bool autoPopupNotificationEmpireDefeat;

	private bool autoPopupNotificationEncounter;

	private bool autoPopupNotificationHeroAvailable;

	private bool autoPopupNotificationHeroInjured;

	/// <summary>
	/// Read through AutoPopupNotificationHeroLevelUp by the hero level-up popup when it is
	/// constructed.
	/// </summary>
	private bool autoPopupNotificationHeroLevelUp;

	private bool autoPopupNotificationHeroRecovered;

	private bool autoPopupNotificationInteractionComplete;

	private bool autoPopupNotificationMajorFactionDiscovery;

	/// <summary>
	/// This flag has no property, registry key or loader here, so it keeps its default false.
	/// </summary>
	private bool autoPopupNotificationMinorFactionAssimilable;

	private bool autoPopupNotificationMinorFactionDiscovery;

	private bool autoPopupNotificationNewEra;

	private bool autoPopupNotificationPopulationModified;

	private bool autoPopupNotificationQuest;

	private bool autoPopupNotificationResourceTypeStrategicDiscovered;

	private bool autoPopupNotificationResourceTypeLuxuryDiscovered;

	private bool autoPopupNotificationSeasonChange;

	private bool autoPopupNotificationTechnologyEnded;

	/// <summary>
	/// Last of the persisted flags; each field has a same-named property and registry key.
	/// </summary>
	private bool autoPopupNotificationUnitLevelUp;

	/// <summary>
	/// Assigned and cleared only in GameService_GameChange and read only by ParseEvent; while it is
	/// null, game events are not filtered by empire.
	/// </summary>
	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	/// <summary>
	/// Assigned once in the BindServices callback and then used to subscribe both end-turn
	/// handlers.
	/// </summary>
	private IEndTurnService endTurnService;

	/// <summary>
	/// Each setter writes the value straight through to the registry as a string, so every
	/// assignment persists, including the initial load in BindServices.
	/// </summary>
	public bool AutoPopupNotificationBailiffReport
	{
		get
		{
			return autoPopupNotificationBailiffReport;
		}
		set
		{
			autoPopupNotificationBailiffReport = value;
			// bool.ToString produces the text "True" or "False", which is what gets stored;
			// BindServices reads the same key back as a bool.
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationBailiffReport, autoPopupNotificationBailiffReport.ToString());
		}
	}

	public bool AutoPopupNotificationBailiffWarning
	{
		get
		{
			return autoPopupNotificationBailiffWarning;
		}
		set
		{
			autoPopupNotificationBailiffWarning = value;
			// There is no change check, so assigning the value it already holds still rewrites the
			// registry entry.
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationBailiffWarning, autoPopupNotificationBailiffWarning.ToString());
		}
	}

	public bool AutoPopupNotificationConstructionEnded
	{
		get
		{
			return autoPopupNotificationConstructionEnded;
		}
		set
		{
			autoPopupNotificationConstructionEnded = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationConstructionEnded, autoPopupNotificationConstructionEnded.ToString());
		}
	}

	public bool AutoPopupNotificationDiplomaticContractStateChange
	{
		get
		{
			return autoPopupNotificationDiplomaticContractStateChange;
		}
		set
		{
			autoPopupNotificationDiplomaticContractStateChange = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationDiplomaticContractStateChange, autoPopupNotificationDiplomaticContractStateChange.ToString());
		}
	}

	public bool AutoPopupNotificationDiplomaticRelationStateChange
	{
		get
		{
			return autoPopupNotificationDiplomaticRelationStateChange;
		}
		set
		{
			autoPopupNotificationDiplomaticRelationStateChange = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationDiplomaticRelationStateChange, autoPopupNotificationDiplomaticRelationStateChange.ToString());
		}
	}

	public bool AutoPopupNotificationEmpireDefeat
	{
		get
		{
			return autoPopupNotificationEmpireDefeat;
		}
		set
		{
			autoPopupNotificationEmpireDefeat = value;
			// Governs the popup type the eliminated-empire event maps to in BindServices.
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationEmpireDefeat, autoPopupNotificationEmpireDefeat.ToString());
		}
	}

	public bool AutoPopupNotificationEncounter
	{
		get
		{
			return autoPopupNotificationEncounter;
		}
		set
		{
			autoPopupNotificationEncounter = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationEncounter, autoPopupNotificationEncounter.ToString());
		}
	}

	public bool AutoPopupNotificationInteractionComplete
	{
		get
		{
			return autoPopupNotificationInteractionComplete;
		}
		set
		{
			autoPopupNotificationInteractionComplete = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationInteractionComplete, autoPopupNotificationInteractionComplete.ToString());
		}
	}

	public bool AutoPopupNotificationHeroAvailable
	{
		get
		{
			return autoPopupNotificationHeroAvailable;
		}
		set
		{
			autoPopupNotificationHeroAvailable = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationHeroAvailable, autoPopupNotificationHeroAvailable.ToString());
		}
	}

	public bool AutoPopupNotificationHeroInjured
	{
		get
		{
			return autoPopupNotificationHeroInjured;
		}
		set
		{
			autoPopupNotificationHeroInjured = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationHeroInjured, autoPopupNotificationHeroInjured.ToString());
		}
	}

	/// <summary>
	/// GuiNotificationHeroLevelUp copies this getter into its autoshow field in its constructor, so
	/// a change here only affects hero level-up popups built afterwards.
	/// </summary>
	public bool AutoPopupNotificationHeroLevelUp
	{
		get
		{
			return autoPopupNotificationHeroLevelUp;
		}
		set
		{
			autoPopupNotificationHeroLevelUp = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationHeroLevelUp, autoPopupNotificationHeroLevelUp.ToString());
		}
	}

	public bool AutoPopupNotificationHeroRecovered
	{
		get
		{
			return autoPopupNotificationHeroRecovered;
		}
		set
		{
			autoPopupNotificationHeroRecovered = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationHeroRecovered, autoPopupNotificationHeroRecovered.ToString());
		}
	}

	public bool AutoPopupNotificationMajorFactionDiscovery
	{
		get
		{
			return autoPopupNotificationMajorFactionDiscovery;
		}
		set
		{
			autoPopupNotificationMajorFactionDiscovery = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationMajorFactionDiscovery, autoPopupNotificationMajorFactionDiscovery.ToString());
		}
	}

	public bool AutoPopupNotificationMinorFactionDiscovery
	{
		get
		{
			return autoPopupNotificationMinorFactionDiscovery;
		}
		set
		{
			autoPopupNotificationMinorFactionDiscovery = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationMinorFactionDiscovery, autoPopupNotificationMinorFactionDiscovery.ToString());
		}
	}

	public bool AutoPopupNotificationNewEra
	{
		get
		{
			return autoPopupNotificationNewEra;
		}
		set
		{
			autoPopupNotificationNewEra = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationNewEra, autoPopupNotificationNewEra.ToString());
		}
	}

	public bool AutoPopupNotificationPopulationModified
	{
		get
		{
			return autoPopupNotificationPopulationModified;
		}
		set
		{
			autoPopupNotificationPopulationModified = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationPopulationModified, autoPopupNotificationPopulationModified.ToString());
		}
	}

	public bool AutoPopupNotificationQuest
	{
		get
		{
			return autoPopupNotificationQuest;
		}
		set
		{
			autoPopupNotificationQuest = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationQuest, autoPopupNotificationQuest.ToString());
		}
	}

	public bool AutoPopupNotificationResourceTypeLuxuryDiscovered
	{
		get
		{
			return autoPopupNotificationResourceTypeLuxuryDiscovered;
		}
		set
		{
			autoPopupNotificationResourceTypeLuxuryDiscovered = value;
			// Luxury and strategic discovery each have their own flag, and both default to false
			// when nothing is stored.
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationResourceTypeLuxuryDiscovered, autoPopupNotificationResourceTypeLuxuryDiscovered.ToString());
		}
	}

	public bool AutoPopupNotificationResourceTypeStrategicDiscovered
	{
		get
		{
			return autoPopupNotificationResourceTypeStrategicDiscovered;
		}
		set
		{
			autoPopupNotificationResourceTypeStrategicDiscovered = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationResourceTypeStrategicDiscovered, autoPopupNotificationResourceTypeStrategicDiscovered.ToString());
		}
	}

	public bool AutoPopupNotificationSeasonChange
	{
		get
		{
			return autoPopupNotificationSeasonChange;
		}
		set
		{
			autoPopupNotificationSeasonChange = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationSeasonChange, autoPopupNotificationSeasonChange.ToString());
		}
	}

	public bool AutoPopupNotificationTechnologyEnded
	{
		get
		{
			return autoPopupNotificationTechnologyEnded;
		}
		set
		{
			autoPopupNotificationTechnologyEnded = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationTechnologyEnded, autoPopupNotificationTechnologyEnded.ToString());
		}
	}

	public bool AutoPopupNotificationUnitLevelUp
	{
		get
		{
			return autoPopupNotificationUnitLevelUp;
		}
		set
		{
			autoPopupNotificationUnitLevelUp = value;
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.AutoPopupNotificationUnitLevelUp, autoPopupNotificationUnitLevelUp.ToString());
		}
	}

	/// <summary>
	/// Event names must be unique in the map; adding the same name twice throws. Both interaction
	/// failure and success share one popup type.
	/// </summary>
	public override IEnumerator BindServices()
	{
		// The base finishes its own binding before this class adds entries to its event map.
		yield return base.BindServices();
		// Alert, city siege, empire plan, game ended and technology needed events have no
		// auto-popup flag in this class; the game ended popup sets autoshow to true itself.
		base.GuiNotificationByEvent.Add(EventAlert.Name, typeof(GuiNotificationAlert));
		base.GuiNotificationByEvent.Add(EventBailiffReport.Name, typeof(GuiNotificationBailiffReport));
		base.GuiNotificationByEvent.Add(EventBailiffWarning.Name, typeof(GuiNotificationBailiffWarning));
		base.GuiNotificationByEvent.Add(EventCitySiegeUpdate.Name, typeof(GuiNotificationCitySiegeUpdate));
		base.GuiNotificationByEvent.Add(EventConstructionEnded.Name, typeof(GuiNotificationConstructionEnded));
		base.GuiNotificationByEvent.Add(EventDiplomaticContractStateChange.Name, typeof(GuiNotificationDiplomaticContractStateChange));
		base.GuiNotificationByEvent.Add(EventDiplomaticRelationStateChange.Name, typeof(GuiNotificationDiplomaticRelationStateChange));
		// The eliminated-empire event opens the EmpireDefeat popup type, which is the kind the
		// EmpireDefeat flag and key name.
		base.GuiNotificationByEvent.Add(EventEmpireEliminated.Name, typeof(GuiNotificationEmpireDefeat));
		base.GuiNotificationByEvent.Add(EventEmpirePlanNeeded.Name, typeof(GuiNotificationEmpirePlanNeeded));
		base.GuiNotificationByEvent.Add(EventEncounterStateChange.Name, typeof(GuiNotificationEncounter));
		// The game ended popup's LoadEvent returns false when there is no session service or no
		// lobby data under the ReadOnlyVictory key, so a mapped event can still be refused.
		base.GuiNotificationByEvent.Add(EventGameEnded.Name, typeof(GuiNotificationGameEnded));
		base.GuiNotificationByEvent.Add(EventHeroAvailable.Name, typeof(GuiNotificationHeroAvailable));
		base.GuiNotificationByEvent.Add(EventHeroInjured.Name, typeof(GuiNotificationHeroInjured));
		// That popup returns an empty description when its hero GUID is missing from the entity
		// repository or is not a Unit.
		base.GuiNotificationByEvent.Add(EventHeroLevelUp.Name, typeof(GuiNotificationHeroLevelUp));
		base.GuiNotificationByEvent.Add(EventHeroRecovered.Name, typeof(GuiNotificationHeroRecovered));
		base.GuiNotificationByEvent.Add(EventInteractionFailed.Name, typeof(GuiNotificationInteractionComplete));
		base.GuiNotificationByEvent.Add(EventInteractionSucceeded.Name, typeof(GuiNotificationInteractionComplete));
		base.GuiNotificationByEvent.Add(EventMajorFactionDiscovery.Name, typeof(GuiNotificationMajorFactionDiscovery));
		// The assimilable popup's LoadEvent refuses events whose minor faction is null, and its
		// constructor never sets autoshow.
		base.GuiNotificationByEvent.Add(EventMinorFactionAssimilable.Name, typeof(GuiNotificationMinorFactionAssimilable));
		base.GuiNotificationByEvent.Add(EventMinorFactionDiscovery.Name, typeof(GuiNotificationMinorFactionDiscovery));
		base.GuiNotificationByEvent.Add(EventNewEra.Name, typeof(GuiNotificationNewEra));
		base.GuiNotificationByEvent.Add(EventPopulationModified.Name, typeof(GuiNotificationPopulationModified));
		// Four quest outcomes get four popup types, all under the one Quest flag.
		base.GuiNotificationByEvent.Add(EventQuestBegun.Name, typeof(GuiNotificationQuestBegun));
		base.GuiNotificationByEvent.Add(EventQuestComplete.Name, typeof(GuiNotificationQuestComplete));
		base.GuiNotificationByEvent.Add(EventQuestFailed.Name, typeof(GuiNotificationQuestFailed));
		base.GuiNotificationByEvent.Add(EventQuestStepChanged.Name, typeof(GuiNotificationQuestStepChanged));
		base.GuiNotificationByEvent.Add(EventResourceTypeLuxuryDiscovered.Name, typeof(GuiNotificationResourceTypeLuxuryDiscovered));
		base.GuiNotificationByEvent.Add(EventResourceTypeStrategicDiscovered.Name, typeof(GuiNotificationResourceTypeStrategicDiscovered));
		base.GuiNotificationByEvent.Add(EventSeasonChange.Name, typeof(GuiNotificationSeasonChange));
		base.GuiNotificationByEvent.Add(EventTechnologyEnded.Name, typeof(GuiNotificationTechnologyEnded));
		base.GuiNotificationByEvent.Add(EventTechnologyNeeded.Name, typeof(GuiNotificationTechnologyNeeded));
		// Last map entry; the flag reads below must come after the base binding above, as the
		// whole method runs in this order.
		base.GuiNotificationByEvent.Add(EventUnitLevelUp.Name, typeof(GuiNotificationUnitLevelUp));
		// Each flag is read with a default used when no value is stored: report, warning,
		// encounter, interaction, era, faction discovery, quest, season and technology open by
		// default, the rest do not.
		AutoPopupNotificationBailiffReport = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationBailiffReport, initialValue: true);
		AutoPopupNotificationBailiffWarning = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationBailiffWarning, initialValue: true);
		// Going through the property writes the value straight back under the same key, so a key
		// that was absent is stored with its default after the first bind.
		AutoPopupNotificationConstructionEnded = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationConstructionEnded, initialValue: false);
		AutoPopupNotificationDiplomaticContractStateChange = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationDiplomaticContractStateChange, initialValue: false);
		AutoPopupNotificationDiplomaticRelationStateChange = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationDiplomaticRelationStateChange, initialValue: false);
		AutoPopupNotificationEmpireDefeat = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationEmpireDefeat, initialValue: false);
		AutoPopupNotificationEncounter = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationEncounter, initialValue: true);
		AutoPopupNotificationHeroAvailable = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationHeroAvailable, initialValue: false);
		AutoPopupNotificationHeroInjured = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationHeroInjured, initialValue: false);
		// Hero level-up defaults to false, so that popup does not open on its own until the player
		// turns it on.
		AutoPopupNotificationHeroLevelUp = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationHeroLevelUp, initialValue: false);
		AutoPopupNotificationHeroRecovered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationHeroRecovered, initialValue: false);
		AutoPopupNotificationInteractionComplete = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationInteractionComplete, initialValue: true);
		AutoPopupNotificationNewEra = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationNewEra, initialValue: true);
		// Both faction discovery kinds default to true; the assimilable kind has no flag here.
		AutoPopupNotificationMajorFactionDiscovery = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationMajorFactionDiscovery, initialValue: true);
		AutoPopupNotificationMinorFactionDiscovery = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationMinorFactionDiscovery, initialValue: true);
		AutoPopupNotificationPopulationModified = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationPopulationModified, initialValue: false);
		AutoPopupNotificationQuest = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationQuest, initialValue: true);
		AutoPopupNotificationResourceTypeLuxuryDiscovered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationResourceTypeLuxuryDiscovered, initialValue: false);
		AutoPopupNotificationResourceTypeStrategicDiscovered = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationResourceTypeStrategicDiscovered, initialValue: false);
		AutoPopupNotificationSeasonChange = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationSeasonChange, initialValue: true);
		AutoPopupNotificationTechnologyEnded = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationTechnologyEnded, initialValue: true);
		// Twenty-two flags are loaded here, one per Registers key.
		AutoPopupNotificationUnitLevelUp = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.AutoPopupNotificationUnitLevelUp, initialValue: false);
		// The settings service is registered only after every flag is loaded, so popups built
		// afterwards read loaded values rather than defaults.
		yield return base.BindService<IEndTurnService>(delegate(IEndTurnService service)
		{
			// The callback stores the bound service in the field that the subscriptions below
			// dereference.
			endTurnService = service;
		});
		// From here other code can obtain this instance as IGuiNotificationSettingsService and
		// read the loaded flags.
		Cyrotor.Unity.Framework.Services.AddService((IGuiNotificationSettingsService)(object)this);
		// Subscription needs the end-turn service bound above; if binding yields no service this
		// dereference fails.
		endTurnService.EndTurnRequested += EndTurnService_EndTurnRequested;
		// Both handlers are private and run only through these subscriptions.
		endTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
	}

	/// <summary>
	/// Game events owned by another empire are dropped. Before a game loads the repository is null
	/// and all events pass through unfiltered.
	/// </summary>
	protected override void ParseEvent(Cyrotor.Unity.Event.Event notification)
	{
		// Notifications that are not GameEvent skip the empire check and always reach the base
		// parser.
		if (notification is GameEvent && playerControllerRepositoryService != null)
		{
			// The is-test above guarantees this cast yields a non-null value.
			GameEvent gameEvent = notification as GameEvent;
			// Reference comparison: the event must carry the exact same empire object as the
			// active player's controller.
			if ((object)gameEvent.Empire != (object)playerControllerRepositoryService.ActivePlayerController.Empire)
			{
				// Returning early skips base.ParseEvent, so the base never sees an event raised
				// for another empire.
				return;
			}
		}
		// Events of the active player's empire, and all events while no game is loaded, are handed
		// to the base here.
		base.ParseEvent(notification);
	}

	/// <summary>
	/// The player repository lives on the game, so it is fetched when a game loads and released on
	/// unload to stop filtering against a stale game.
	/// </summary>
	protected override void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		// The base handler runs first, and only then is this class's repository reference updated.
		base.GameService_GameChange(sender, e);
		switch (e.Action)
		{
		case GameChangeAction.Set:
			// The repository is fetched from the new game's own services, so each loaded game gets
			// its own filter target.
			playerControllerRepositoryService = e.Game.Services.GetService<IPlayerControllerRepositoryService>();
			break;
		case GameChangeAction.Releasing:
			// Other change actions leave the current reference untouched.
			playerControllerRepositoryService = null;
			break;
		}
	}

	/// <summary>
	/// Requesting end of turn dismisses visible popups; the full clear waits for the
	/// finished-and-locked state.
	/// </summary>
	private void EndTurnService_EndTurnRequested(object sender, EventArgs e)
	{
		((Cyrotor.Unity.Gui.GuiNotificationManager)this).DismissAll();
	}

	/// <summary>
	/// Unlike the request handler, which only dismisses, this one empties the notifications once
	/// the turn is locked.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// The state is matched by its type name as a string, so a differently named state type
		// would never reach the Clear call.
		switch (e.GameClientStateType.Name)
		{
		// Only this state clears notifications; all other client states are ignored.
		case "GameClientState_Turn_FinishedAndLocked":
			((Cyrotor.Unity.Gui.GuiNotificationManager)this).Clear();
			// Any other state name falls out of the switch with no effect.
			break;
		}
	}
}
