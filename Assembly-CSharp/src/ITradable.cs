/*
 * A binary-serializable market tradable with a ulong UID, a quantity, a category and empire
 * exclusion bits. It records the turns of first placement, last exchange and last hit, and gives
 * prices with sales taxes per transaction type and empire.
 */
using Cyrotor.IO;

public interface ITradable : IBinarySerializable
{
    int EmpireExclusionBits { get; }

    float Quantity { get; }

    TradableCategoryDefinition TradableCategoryDefinition { get; }

    int TurnWhenFirstPlacedOnMarket { get; }

    int TurnWhenLastExchangedOnMarket { get; }

    int TurnWhenLastHitOnMarket { get; }

    ulong UID { get; }

    float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire);

    /// <summary>
    /// Takes an explicit quantity, while the overload above it takes no quantity argument.
    /// </summary>
    float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire, float quantity);

    bool TryGuiElementName(Empire empire, out string guiElementName);
}
