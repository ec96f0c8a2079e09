/*
 * Market service that creates tradables from boosters, heroes, units and resources, then reserves,
 * consumes or collects them by ulong UID. It tracks tendencies per tradable category and a
 * read-only list of past transactions. It also replicates units and unit designs, which can later
 * be retrieved by GUID or by ulong barcode. Changes to the tradable collection and completed
 * transactions are announced through two events, and the service is IDumpable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ITradeManagementService : IService, IDumpable
{
    event EventHandler<TradableCollectionChangeEventArgs> CollectionChange;

    event EventHandler<TradableTransactionCompleteEventArgs> TransactionComplete;

    void Clear();

    /// <summary>
    /// A booster takes a definition name, a quantity and any number of entity GUIDs as params.
    /// </summary>
    Tradable CreateNewTradableBooster(StaticString boosterDefinitionName, float quantity, params GameEntityGUID[] gameEntityGUIDs);

    Tradable CreateNewTradableHero(Unit unit);

    Tradable CreateNewTradableUnit(Unit unit);

    Tradable CreateNewTradableResources(StaticString resourceName, float quantity);

    void Collect();

    bool CollectTradableBooster(TradableBooster tradableBooster);

    /// <summary>
    /// Unit collection also takes the unit and an empire index, unlike booster and resource
    /// collection.
    /// </summary>
    bool CollectTradableUnit(TradableUnit tradableUnit, Unit unit, int empireIndex);

    bool CollectTradableResource(TradableResource tradableResource);

    ReadOnlyCollection<TradableTransaction> GetPastTransactions();

    void NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, ITradable tradable, float quantity, float price);

    void OnBeginTurn();

    void ReplicateUnit(Unit unit);

    void ReplicateUnitDesign(UnitDesign unitDesign);

    void SetTendency(StaticString tradableCategoryName, float tendency);

    bool TryConsumeTradable(ulong uid, float quantity);

    /// <summary>
    /// Extra allocation arguments are passed as untyped params after the receiving empire.
    /// </summary>
    bool TryConsumeTradableAndAllocateTo(ulong uid, float quantity, Empire empire, params object[] parameters);

    bool TryGetTradableByUID(ulong uid, out ITradable tradable);

    bool TryGetTradableCategories(out List<TradableCategoryDefinition> tradableCategoryDefinitions);

    bool TryGetTradableCategoryState(StaticString tradableCategoryName, out TradableCategoryTendency state);

    bool TryGetTradables(StaticString tradableCategoryName, out List<ITradable> tradables);

    bool TryRetrieveUnit(GameEntityGUID gameEntityGUID, out Unit unit);

    bool TryRetrieveUnitDesign(ulong barcode, out UnitDesign unitDesign);

    /// <summary>
    /// Reserving hands back the tradable through an out parameter along with the bool result.
    /// </summary>
    bool TryReserveTradable(ulong uid, float quantity, out ITradable tradable);

    /// <summary>
    /// Returns a float, whereas SetTendency assigns a tendency by category name.
    /// </summary>
    float UpdateTendency(TradableCategoryDefinition tradableCategoryDefinition, float amount);
}
