/*
 * Represents a unit on the market, identified by its design barcode and entity GUID, with a level
 * and a last known origin. Static pricing picks a category definition (the hero category for hero
 * profiles), values the unit from its design price scaled by level, and applies sales taxes.
 * TryAllocateTo finds or registers the design for the buying empire, takes the unit from the trade
 * service, puts it in a city and registers it as a game entity. Binary and XML save/load both
 * append the same four fields after the base fields, but in different orders.
 */
using System;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class TradableUnit : Tradable, IXmlSerializable, ITradableWithOrigin
{
    /// <summary>
    /// Category key used to price units that are not heroes.
    /// </summary>
    public static StaticString ReadOnlyCategory = new StaticString("TradableUnit");
    /// <summary>
    /// Tag on designs registered for bought units; it lets the lookup in TryAllocateTo find and
    /// reuse such a design.
    /// </summary>
    public static StaticString ReadOnlyMercenary = new StaticString("Mercenary");
    public static StaticString ReadOnlyNeutral = new StaticString("TradableUnitNeutral");
    public static StaticString ReadOnlyHero = new StaticString("TradableHero");
    public static StaticString ReadOnlyHeroExclusive = new StaticString("TradableHeroExclusive");

    public TradableUnit()
    {
        // New instances start with an undefined origin until loading sets one.
        this.LastKnownOrigin = TradableOrigin.Undefined;
    }

    public ulong Barcode { get; set; }

    public GameEntityGUID GameEntityGUID { get; set; }

    public TradableOrigin LastKnownOrigin { get; set; }

    public short Level { get; set; }

    /// <summary>
    /// Returns 0 when the database has no definition for the chosen category.
    /// </summary>
    public static float GetPriceWithSalesTaxes(Unit unit, TradableTransactionType transactionType, Empire empire, float quantity = 1f)
    {
        TradableCategoryDefinition tradableCategoryDefinition;
        IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
        StaticString categoryName = TradableUnit.ReadOnlyCategory;
        // Only a UnitProfile flagged as a hero switches to the hero category; every other design
        // keeps the unit category.
        UnitProfile unitProfile = unit.UnitDesign as UnitProfile;
        if (unitProfile != null)
        {
            if (unitProfile.IsHero)
            {
                categoryName = TradableHero.ReadOnlyCategory;
            }
        }
        if (database.TryGetValue(categoryName, out tradableCategoryDefinition))
        {
            float value = TradableUnit.GetValue(unit);
            float unitPrice = Tradable.GetUnitPrice(tradableCategoryDefinition, value);
            // The per-item price is multiplied by the quantity before taxes, so taxes apply to the
            // whole amount.
            return Tradable.ApplySalesTaxes(unitPrice * quantity, transactionType, empire);
        }
        return 0f;
    }

    /// <summary>
    /// Design price scaled linearly by level: with a price of 100, level 2 and a multiplier of
    /// 0.25, the result is 100 × 1.5 = 150. Without a design price, the result is 0 at any level.
    /// </summary>
    public static float GetValue(Unit unit)
    {
        float unitPrice = 0f;
        float designPrice = 0f;
        if (UnitDesign.TryGetUnitPrice(unit.UnitDesign, out designPrice))
        {
            unitPrice += designPrice;
        }
        unitPrice *= 1f + (unit.Level * Tradable.UnitLevelMultiplier);
        return unitPrice;
    }

    /// <summary>
    /// Reads base fields, then barcode, GUID, origin as sbyte and level as short; this must match
    /// the order in Serialize.
    /// </summary>
    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.Barcode = reader.ReadUInt64();
        this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.LastKnownOrigin = (TradableOrigin)reader.ReadSByte();
        this.Level = reader.ReadInt16();
    }

    public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
    {
        if (empire == null)
        {
            throw new NullReferenceException("empire");
        }
        // The interior department supplies the default destination, the main city.
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        if (departmentOfTheInterior != null)
        {
            IGameService gameService = Services.GetService<IGameService>();
            if ((gameService != null) && (gameService.Game != null))
            {
                ITradeManagementService tradeManagementService = ((Cyrotor.Unity.Framework.IServiceProvider)gameService.Game.Services).GetService<ITradeManagementService>();
                if (tradeManagementService == null)
                {
                    return false;
                }

                UnitDesign design = null;
                DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense != null)
                {
                    // First looks for a design this empire already holds with the same barcode and
                    // the Mercenary tag, so later purchases reuse one design.
                    design = departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().FirstOrDefault(iterator => (iterator.Barcode == this.Barcode) && iterator.Tags.Contains(TradableUnit.ReadOnlyMercenary));
                }
                if (design == null)
                {
                    // Otherwise the trade service supplies the design, which is registered hidden
                    // and stamped with the barcode and tag so the lookup above finds it next time.
                    tradeManagementService.TryRetrieveUnitDesign(this.Barcode, out design);
                    if (design != null)
                    {
                        design = departmentOfDefense.RegisterUnitDesign(design, DepartmentOfDefense.UnitDesignState.Hidden);
                        design.Barcode = this.Barcode;
                        design.Tags.AddTag(TradableUnit.ReadOnlyMercenary);
                    }
                }
                Unit unit;
                if ((design != null) && tradeManagementService.TryRetrieveUnit(this.GameEntityGUID, out unit))
                {
                    // The unit takes the buyer's copy of its design before it is placed.
                    unit.UnitDesign = design;
                    IGarrison destination = departmentOfTheInterior.MainCity;
                    // An optional first parameter chooses the destination city in place of the
                    // main city.
                    if ((parameters != null) && (parameters.Length > 0))
                    {
                        destination = parameters[0] as City;
                    }
                    destination.AddUnit(unit);
                    // The unit is placed in the garrison first and registered as a game entity
                    // second.
                    IGameEntityRepositoryService gameEntityRepositoryService = ((Cyrotor.Unity.Framework.IServiceProvider)gameService.Game.Services).GetService<IGameEntityRepositoryService>();
                    if (gameEntityRepositoryService != null)
                    {
                        ((IRepositoryService<IGameEntity>)gameEntityRepositoryService).Register(unit);
                        return true;
                    }
                    // Without the repository service the unit is taken back out of the garrison
                    // and the method returns false, so no unplaced unit is counted as delivered.
                    destination.RemoveUnit(unit);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Looks up the name in the trade service first, where a profile's GUI element name overrides
    /// the design name. It then tries the empire's registered designs by barcode, and gives an
    /// empty string and false if neither finds one.
    /// </summary>
    public override bool TryGuiElementName(Empire empire, out string guiElementName)
    {
        IGameService gameService = Services.GetService<IGameService>();
        if ((gameService != null) && (gameService.Game != null))
        {
            ITradeManagementService tradeManagementService = ((Cyrotor.Unity.Framework.IServiceProvider)gameService.Game.Services).GetService<ITradeManagementService>();
            UnitDesign unitDesign;
            if ((tradeManagementService != null) && tradeManagementService.TryRetrieveUnitDesign(this.Barcode, out unitDesign))
            {
                guiElementName = (string)unitDesign.Name;
                UnitProfile profile = unitDesign as UnitProfile;
                if (profile != null)
                {
                    guiElementName = (string)profile.ProfileGuiElementName;
                }
                return true;
            }
            DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
            if (agency != null)
            {
                UnitDesign design = agency.UnitDesignDatabase.GetRegisteredUnitDesignsAsEnumerable().FirstOrDefault(iterator => iterator.Barcode == this.Barcode);
                if (design != null)
                {
                    guiElementName = (string)design.Name;
                    return true;
                }
            }
        }
        guiElementName = string.Empty;
        return false;
    }

    /// <summary>
    /// XML order is GUID, barcode, level, origin, which differs from the binary order; each reader
    /// must stay matched with its own writer.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        this.GameEntityGUID = (GameEntityGUID)reader.ReadElementString<ulong>("GameEntityGUID");
        this.Barcode = reader.ReadElementString<ulong>("Barcode");
        this.Level = reader.ReadElementString<short>("Level");
        this.LastKnownOrigin = (TradableOrigin)reader.ReadElementString<sbyte>("Origin");
    }

    /// <summary>
    /// Writes barcode, GUID, origin and level after the base fields, the order Deserialize expects.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.Barcode);
        writer.Write((ulong)this.GameEntityGUID);
        writer.Write((sbyte)this.LastKnownOrigin);
        writer.Write(this.Level);
    }

    /// <summary>
    /// Element names and order mirror ReadXml.
    /// </summary>
    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteElementString<ulong>("GameEntityGUID", (ulong)this.GameEntityGUID);
        writer.WriteElementString<ulong>("Barcode", this.Barcode);
        writer.WriteElementString<short>("Level", this.Level);
        writer.WriteElementString<sbyte>("Origin", (sbyte)this.LastKnownOrigin);
    }
}
