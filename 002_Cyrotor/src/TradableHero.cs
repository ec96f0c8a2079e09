using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class TradableHero : TradableUnit
{
    public static StaticString ReadOnlyCategory = new StaticString("TradableHero");

    /// <summary>
    /// Hands the traded hero to the receiving empire. Returns true only when the unit is found,
    /// given a design, made a hero and registered as a game entity; on any other outcome it returns
    /// false.
    /// </summary>
    public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
    {
        if (empire == null)
        {
            throw new System.NullReferenceException("empire");
        }
        DepartmentOfEducation agency = empire.GetAgency<DepartmentOfEducation>();
        if (agency != null)
        {
            IGameService service = Services.GetService<IGameService>();
            if (service != null && service.Game != null)
            {
                ITradeManagementService service2 = service.Game.Services.GetService<ITradeManagementService>();
                if (service2 == null)
                {
                    return false;
                }
                UnitDesign unitDesign = null;
                DepartmentOfDefense agency2 = empire.GetAgency<DepartmentOfDefense>();
                if (agency2 != null)
                {
                    // Looks for a design already in the empire that carries the same barcode, so a
                    // repeat trade reuses it rather than registering a second copy.
                    unitDesign = (from iterator in agency2.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable()
                                  where iterator.Barcode == this.Barcode
                                  select iterator).FirstOrDefault<UnitDesign>();
                }
                if (unitDesign == null)
                {
                    service2.TryRetrieveUnitDesign(this.Barcode, out unitDesign);
                    if (unitDesign != null)
                    {
                        // The registered design keeps the traded barcode, so the barcode lookup
                        // above finds it on a later trade.
                        unitDesign = agency2.RegisterHeroUnitDesign(unitDesign);
                        unitDesign.Barcode = this.Barcode;
                    }
                }
                // Without a design the unit is never retrieved and nothing is created, so the
                // empire's state stays as it was.
                Unit unit;
                if (unitDesign != null && service2.TryRetrieveUnit(this.GameEntityGUID, out unit))
                {
                    unit.UnitDesign = unitDesign;
                    // The hero is created before registration, so when no repository service
                    // exists the hero is taken out again below and the call reports failure.
                    agency.CreateHero(unit);
                    IGameEntityRepositoryService service3 = service.Game.Services.GetService<IGameEntityRepositoryService>();
                    if (service3 != null)
                    {
                        service3.Register(unit);
                        IEventService service4 = Services.GetService<IEventService>();
                        if (service4 != null)
                        {
                            // Only announced once the unit is registered, so listeners can look up
                            // the unit.
                            service4.Notify(new EventHeroAvailable(empire, unit));
                        }
                        return true;
                    }
                    agency.InternalRemoveHero(unit);
                }
            }
        }
        return false;
    }
}
