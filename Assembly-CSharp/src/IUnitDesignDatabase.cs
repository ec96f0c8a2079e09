/*
 * Unit design catalogue split into database-compatible, user-defined, outdated, registered and
 * available designs, plus available unit bodies. It offers validity checks for designs and bodies
 * and lookups by model or by name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;

public interface IUnitDesignDatabase
{
    ReadOnlyCollection<UnitDesign> DatabaseCompatibleUnitDesigns { get; }

    ReadOnlyCollection<UnitDesign> UserDefinedUnitDesigns { get; }

    ReadOnlyCollection<UnitBodyDefinition> AvailableUnitBodyDefinitions { get; }

    bool CheckWhetherUnitBodyDefinitionIsValid(UnitBodyDefinition unitDesign);

    bool CheckWhetherUnitDesignIsValid(UnitDesign unitDesign);

    IEnumerable<UnitBodyDefinition> GetAvailableUnitBodyDefinitionsAsEnumerable();

    IEnumerable<UnitDesign> GetAvailableUnitDesignsAsEnumerable();

    IEnumerable<UnitDesign> GetDatabaseCompatibleUnitDesignsAsEnumerable();

    IEnumerable<UnitDesign> GetUserDefinedUnitDesignsAsEnumerable();

    IEnumerable<UnitDesign> GetOutdatedUnitDesignsAsEnumerable();

    IEnumerable<UnitDesign> GetRegisteredUnitDesignsAsEnumerable();

    /// <summary>
    /// A design can be looked up by model number, by model and revision, or by name. Each overload
    /// takes searchAlsoInOutdated, false by default, and returns success as a bool.
    /// </summary>
    bool TryGetValue(uint model, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);

    bool TryGetValue(uint model, uint modelRevision, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);

    bool TryGetValue(StaticString unitDesignName, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);
}
