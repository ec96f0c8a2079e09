/*
 * Declares a service of boolean options, one per kind of in-game notification, each tagged with an
 * OptionTypeToggle attribute. The string in every attribute repeats its property's name exactly,
 * so renaming one side without the other breaks the pairing between them.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

/// <summary>
/// Derives from the framework IService and declares only read-write bool properties, with no
/// methods or events.
/// </summary>
public interface IGuiNotificationSettingsService : IService
{
    /// <summary>
    /// Bailiff notifications come as a pair, a warning and a report, each with its own toggle.
    /// </summary>
    [OptionTypeToggle("AutoPopupNotificationBailiffWarning")]
    bool AutoPopupNotificationBailiffWarning { get; set; }

    [OptionTypeToggle("AutoPopupNotificationBailiffReport")]
    bool AutoPopupNotificationBailiffReport { get; set; }

    [OptionTypeToggle("AutoPopupNotificationConstructionEnded")]
    bool AutoPopupNotificationConstructionEnded { get; set; }

    /// <summary>
    /// Diplomatic notifications are split into contract state changes and relation state changes,
    /// and each is toggled on its own.
    /// </summary>
    [OptionTypeToggle("AutoPopupNotificationDiplomaticContractStateChange")]
    bool AutoPopupNotificationDiplomaticContractStateChange { get; set; }

    [OptionTypeToggle("AutoPopupNotificationDiplomaticRelationStateChange")]
    bool AutoPopupNotificationDiplomaticRelationStateChange { get; set; }

    [OptionTypeToggle("AutoPopupNotificationEmpireDefeat")]
    bool AutoPopupNotificationEmpireDefeat { get; set; }

    [OptionTypeToggle("AutoPopupNotificationEncounter")]
    bool AutoPopupNotificationEncounter { get; set; }

    /// <summary>
    /// Hero toggles cover availability, level up, injury and recovery, each independent of the
    /// others.
    /// </summary>
    [OptionTypeToggle("AutoPopupNotificationHeroAvailable")]
    bool AutoPopupNotificationHeroAvailable { get; set; }

    [OptionTypeToggle("AutoPopupNotificationHeroLevelUp")]
    bool AutoPopupNotificationHeroLevelUp { get; set; }

    [OptionTypeToggle("AutoPopupNotificationHeroInjured")]
    bool AutoPopupNotificationHeroInjured { get; set; }

    [OptionTypeToggle("AutoPopupNotificationHeroRecovered")]
    bool AutoPopupNotificationHeroRecovered { get; set; }

    [OptionTypeToggle("AutoPopupNotificationInteractionComplete")]
    bool AutoPopupNotificationInteractionComplete { get; set; }

    /// <summary>
    /// Faction discovery is split into major and minor factions.
    /// </summary>
    [OptionTypeToggle("AutoPopupNotificationMajorFactionDiscovery")]
    bool AutoPopupNotificationMajorFactionDiscovery { get; set; }

    [OptionTypeToggle("AutoPopupNotificationMinorFactionDiscovery")]
    bool AutoPopupNotificationMinorFactionDiscovery { get; set; }

    [OptionTypeToggle("AutoPopupNotificationNewEra")]
    bool AutoPopupNotificationNewEra { get; set; }

    [OptionTypeToggle("AutoPopupNotificationPopulationModified")]
    bool AutoPopupNotificationPopulationModified { get; set; }

    [OptionTypeToggle("AutoPopupNotificationQuest")]
    bool AutoPopupNotificationQuest { get; set; }

    /// <summary>
    /// Resource discovery is split into luxury and strategic resource types.
    /// </summary>
    [OptionTypeToggle("AutoPopupNotificationResourceTypeLuxuryDiscovered")]
    bool AutoPopupNotificationResourceTypeLuxuryDiscovered { get; set; }

    [OptionTypeToggle("AutoPopupNotificationResourceTypeStrategicDiscovered")]
    bool AutoPopupNotificationResourceTypeStrategicDiscovered { get; set; }

    [OptionTypeToggle("AutoPopupNotificationSeasonChange")]
    bool AutoPopupNotificationSeasonChange { get; set; }

    [OptionTypeToggle("AutoPopupNotificationTechnologyEnded")]
    bool AutoPopupNotificationTechnologyEnded { get; set; }

    /// <summary>
    /// Unit level up has its own toggle, apart from hero level up.
    /// </summary>
    [OptionTypeToggle("AutoPopupNotificationUnitLevelUp")]
    bool AutoPopupNotificationUnitLevelUp { get; set; }
}
