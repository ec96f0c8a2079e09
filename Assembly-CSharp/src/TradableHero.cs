/*
 * Turns a traded hero into a hero of the receiving empire. It finds a unit design with this
 * barcode, fetches the unit from the trade service by entity GUID and gives the unit that design.
 * The unit is then made a hero, registered and announced. Returns false when a needed agency,
 * service, design or unit is missing.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class TradableHero : TradableUnit
{
    public static StaticString ReadOnlyCategory = new StaticString("TradableHero");

    public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
    {
        if (empire == null)
        {
            // A null empire throws instead of returning false.
            throw new System.NullReferenceException("empire");
        }
        DepartmentOfEducation agency = empire.GetAgency<DepartmentOfEducation>();
        if (agency != null)
        {
            IGameService service = Services.GetService<IGameService>();
            if (service != null && service.Game != null)
            {
                ITradeManagementService tradeManagementService = service.Game.Services.GetService<ITradeManagementService>();
                if (tradeManagementService == null)
                {
                    return false;
                }
                UnitDesign unitDesign = null;
                DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense != null)
                {
                    // The empire's own available designs are searched first, and the first one
                    // with a matching barcode is taken.
                    unitDesign = (from iterator in departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable()
                                  where iterator.Barcode == this.Barcode
                                  select iterator).FirstOrDefault<UnitDesign>();
                }
                if (unitDesign == null)
                {
                    // Otherwise the design is fetched from the trade service and registered as a
                    // hero design for the empire. The registered design is then given this
                    // barcode.
                    tradeManagementService.TryRetrieveUnitDesign(this.Barcode, out unitDesign);
                    if (unitDesign != null)
                    {
                        unitDesign = departmentOfDefense.RegisterHeroUnitDesign(unitDesign);
                        unitDesign.Barcode = this.Barcode;
                    }
                }
                Unit unit;
                // Without both a design and a unit found by this item's GUID, the method returns
                // false.
                if (unitDesign != null && tradeManagementService.TryRetrieveUnit(this.GameEntityGUID, out unit))
                {
                    unit.UnitDesign = unitDesign;
                    agency.CreateHero(unit);
                    IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
                    if (gameEntityRepositoryService != null)
                    {
                        gameEntityRepositoryService.Register(unit);
                        IEventService eventService = Services.GetService<IEventService>();
                        if (eventService != null)
                        {
                            eventService.Notify(new EventHeroAvailable(empire, unit));
                        }
                        return true;
                    }
                    // Without a repository service, the hero creation is undone and false is
                    // returned, so a hero is kept only once it has been registered.
                    agency.InternalRemoveHero(unit);
                }
            }
        }
        return false;
    }
}
