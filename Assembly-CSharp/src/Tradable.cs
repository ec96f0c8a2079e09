using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A lot on the market: a quantity of one kind (resource, unit, hero, booster) in a tradable category, with its value,
/// the turns it was placed, exchanged and last hit, and the empires it is not offered to. Its price comes from its
/// category (reference price plus its value, moved by the category's tendency) with the sales taxes.
/// </summary>
public abstract class Tradable : ITradable, IXmlSerializable
{
	protected Tradable()
	{
	}

	/// <summary>
	/// A unit is worth this much more of its design price a level (registry Gameplay/Tradables/UnitLevelMultiplier).
	/// </summary>
	public static float UnitLevelMultiplier
	{
		get
		{
			return Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Tradables/UnitLevelMultiplier", 0.25f);
		}
	}

	/// <summary>
	/// The part of a price that goes to taxes (registry Gameplay/Tradables/SalesTaxes): a buyer pays it on top, a
	/// seller gets the price less it.
	/// </summary>
	public static float SalesTaxes
	{
		get
		{
			return Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Tradables/SalesTaxes", 0.1f);
		}
	}

	public int EmpireExclusionBits { get; set; }

	public float Quantity { get; set; }

	public TradableCategoryDefinition TradableCategoryDefinition { get; set; }

	public int TurnWhenFirstPlacedOnMarket { get; set; }

	public int TurnWhenLastExchangedOnMarket { get; set; }

	public int TurnWhenLastHitOnMarket { get; set; }

	public ulong UID { get; set; }

	public float Value { get; set; }

	public static float ApplySalesTaxes(float price, TradableTransactionType transactionType, Empire empire)
	{
		return (transactionType == TradableTransactionType.Buyout) ? (price * (1f + Tradable.SalesTaxes)) : (price * (1f - Tradable.SalesTaxes));
	}

	/// <summary>
	/// The price of one item of a category worth the value: its reference price and value, times one plus the
	/// category's tendency (as sensitive as the category is to it); never below zero.
	/// </summary>
	public static float GetUnitPrice(TradableCategoryDefinition tradableCategoryDefinition, float value)
	{
		float price = tradableCategoryDefinition.ReferencePrice + value * tradableCategoryDefinition.ValueModifier;
		TradableCategoryTendency tendency;
		ITradeManagementService tradeManagementService = Tradable.GetTradeManagementService();
		if (tradeManagementService != null && tradeManagementService.TryGetTradableCategoryState(tradableCategoryDefinition.Name, out tendency))
		{
			price *= 1f + tendency.Value * tradableCategoryDefinition.SensitivityToTendency;
		}
		return System.Math.Max(0f, price);
	}

	public float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire)
	{
		return this.GetPriceWithSalesTaxes(transactionType, empire, 1f);
	}

	public virtual float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire, float quantity)
	{
		return Tradable.ApplySalesTaxes(Tradable.GetUnitPrice(this.TradableCategoryDefinition, this.Value) * quantity, transactionType, empire);
	}

	/// <summary>
	/// The price of one item without the category's tendency.
	/// </summary>
	public float GetReferencePriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire)
	{
		float price = this.TradableCategoryDefinition.ReferencePrice + this.Value * this.TradableCategoryDefinition.ValueModifier;
		return Tradable.ApplySalesTaxes(price, transactionType, empire);
	}

	/// <summary>
	/// Hands the quantity to the empire (the trade service has taken it off the market).
	/// </summary>
	public abstract bool TryAllocateTo(Empire empire, float quantity, params object[] parameters);

	public abstract bool TryGuiElementName(Empire empire, out string guiElementName);

	public virtual void Deserialize(BinaryReader reader)
	{
		this.UID = reader.ReadUInt64();
		this.Quantity = reader.ReadSingle();
		this.Value = reader.ReadSingle();
		this.TradableCategoryDefinition = Tradable.GetTradableCategoryDefinition(reader.ReadString());
		this.EmpireExclusionBits = reader.ReadInt32();
		this.TurnWhenFirstPlacedOnMarket = reader.ReadInt32();
		this.TurnWhenLastExchangedOnMarket = reader.ReadInt32();
		this.TurnWhenLastHitOnMarket = reader.ReadInt32();
	}

	public virtual void Serialize(BinaryWriter writer)
	{
		writer.Write(this.UID);
		writer.Write(this.Quantity);
		writer.Write(this.Value);
		writer.Write((string)this.TradableCategoryDefinition.Name);
		writer.Write(this.EmpireExclusionBits);
		writer.Write(this.TurnWhenFirstPlacedOnMarket);
		writer.Write(this.TurnWhenLastExchangedOnMarket);
		writer.Write(this.TurnWhenLastHitOnMarket);
	}

	/// <summary>
	/// The base fields are the element's attributes; a subclass reads its elements after them.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		this.UID = reader.GetAttribute<ulong>("UID");
		this.Quantity = reader.GetAttribute<float>("Quantity");
		this.Value = reader.GetAttribute<float>("Value");
		this.TradableCategoryDefinition = Tradable.GetTradableCategoryDefinition(reader.GetAttribute("Category"));
		this.EmpireExclusionBits = reader.GetAttribute<int>("EmpireExclusionBits");
		this.TurnWhenFirstPlacedOnMarket = reader.GetAttribute<int>("TurnWhenFirstPlacedOnMarket");
		this.TurnWhenLastExchangedOnMarket = reader.GetAttribute<int>("TurnWhenLastExchangedOnMarket");
		this.TurnWhenLastHitOnMarket = reader.GetAttribute<int>("TurnWhenLastHitOnMarket");
		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("UID", this.UID);
		writer.WriteAttributeString<float>("Quantity", this.Quantity);
		writer.WriteAttributeString<float>("Value", this.Value);
		writer.WriteAttributeString<string>("Category", this.TradableCategoryDefinition.Name);
		writer.WriteAttributeString<int>("EmpireExclusionBits", this.EmpireExclusionBits);
		writer.WriteAttributeString<int>("TurnWhenFirstPlacedOnMarket", this.TurnWhenFirstPlacedOnMarket);
		writer.WriteAttributeString<int>("TurnWhenLastExchangedOnMarket", this.TurnWhenLastExchangedOnMarket);
		writer.WriteAttributeString<int>("TurnWhenLastHitOnMarket", this.TurnWhenLastHitOnMarket);
	}

	protected static ITradeManagementService GetTradeManagementService()
	{
		IGameService gameService = Services.GetService<IGameService>();
		return (gameService == null || gameService.Game == null) ? null : gameService.Game.Services.GetService<ITradeManagementService>();
	}

	private static TradableCategoryDefinition GetTradableCategoryDefinition(string name)
	{
		TradableCategoryDefinition tradableCategoryDefinition;
		Databases.GetDatabase<TradableCategoryDefinition>(false).TryGetValue(name, out tradableCategoryDefinition);
		return tradableCategoryDefinition;
	}
}
