/*
 * Puts the hero's name into hero notifications. LoadEvent looks up the event's entity in the
 * game's entity repository and keeps its GUID only when the entity is a Unit whose design is a
 * hero profile. FormatDescription looks that GUID up again and inserts the unit design's localized
 * name into the localized format. The repository is fetched in the constructor, so a running game
 * must exist when the notification is created.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
public class GuiNotificationHeroBase : GuiNotification {

    protected IGameEntityRepositoryService gameEntityRepositoryService;

    public GuiNotificationHeroBase() :
        base() {
        var gameService = Services.GetService<IGameService>();
        gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
    }

    public GameEntityGUID HeroGuid { get; private set; }

    public override string FormatDescription(string baseFormat, Cyrotor.Unity.Gui.IGuiService guiService) {
        var eventHeroBase = this.RaisedEvent as EventHeroBase;

        // Zero means LoadEvent found no hero, so a non-hero unit gives the fallback text instead
        // of a lookup.
        if (eventHeroBase != null && HeroGuid != GameEntityGUID.Zero) {
            IGameEntity gameEntity;
            // The entity may have left the repository since loading, and then an empty string is
            // returned.
            if (gameEntityRepositoryService.TryGetValue(HeroGuid, out gameEntity) == false) {
                return string.Empty;
            }
            if ((gameEntity is Unit) == false) {
                return string.Empty;
            }
            var hero = gameEntity as Unit;

            return String.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), hero.UnitDesign.LocalizedName);
        }

        return "Invalid hero";

    }

    public override bool LoadEvent(Event notification) {
        
        if ((notification is EventHeroBase) == true) {
            
            // The GUID is reset first so that a reused notification does not keep an earlier
            // hero's GUID when this event's unit is not a hero.
            HeroGuid = GameEntityGUID.Zero;

            var eventHeroBase = notification as EventHeroBase;

            IGameEntity gameEntity;
            if (gameEntityRepositoryService.TryGetValue(eventHeroBase.GameEntityGUID, out gameEntity) == false) {
                return false;
            }
            if ((gameEntity is Unit) == false) {
                return false;
            }

            var hero = gameEntity as Unit;
            var heroUnitProfile = hero.UnitDesign as UnitProfile;

            if (heroUnitProfile != null && heroUnitProfile.IsHero) {
                HeroGuid = eventHeroBase.GameEntityGUID;
            }

            // A non-hero unit still loads through the base class, and only the GUID stays Zero.
            return base.LoadEvent(notification);
        }

        return false;
    }
}
