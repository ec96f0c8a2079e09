using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The game's market: the tradables on sale (resources, units, heroes, boosters) each with a UID, grouped by their
/// category; each category's tendency, which buyouts raise, sellouts lower and every turn brings back toward zero; the
/// units and designs held while their tradables are on sale; and the past transactions. A save holds them all.
/// </summary>
public class TradeManager : GameAncillary, ITradeManagementService, IXmlSerializable
{
	private readonly Dictionary<ulong, Tradable> tradables = new Dictionary<ulong, Tradable>();

	private readonly Dictionary<StaticString, TradableCategoryTendency> tendencies = new Dictionary<StaticString, TradableCategoryTendency>();

	private readonly Dictionary<ulong, Unit> units = new Dictionary<ulong, Unit>();

	private readonly Dictionary<ulong, UnitDesign> unitDesigns = new Dictionary<ulong, UnitDesign>();

	private readonly List<TradableTransaction> pastTransactions = new List<TradableTransaction>();

	private ulong nextUID = 1ul;

	public event EventHandler<TradableCollectionChangeEventArgs> CollectionChange;

	public event EventHandler<TradableTransactionCompleteEventArgs> TransactionComplete;

	/// <summary>
	/// The part of its tendency that a category loses each turn (registry Gameplay/Tradables/TendencyDecay).
	/// </summary>
	private static float TendencyDecay
	{
		get
		{
			return Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Tradables/TendencyDecay", 0.1f);
		}
	}

	private int Turn
	{
		get
		{
			return (base.Game == null) ? 0 : base.Game.Turn;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ITradeManagementService>(this);
	}

	public void Clear()
	{
		this.tradables.Clear();
		this.tendencies.Clear();
		this.units.Clear();
		this.unitDesigns.Clear();
		this.pastTransactions.Clear();
	}

	public Tradable CreateNewTradableBooster(StaticString boosterDefinitionName, float quantity, params GameEntityGUID[] gameEntityGUIDs)
	{
		TradableBooster tradable = new TradableBooster();
		tradable.BoosterDefinitionName = boosterDefinitionName;
		tradable.GameEntityGUIDs = gameEntityGUIDs;
		return this.PlaceOnMarket(tradable, "TradableBooster" + (string)boosterDefinitionName, quantity);
	}

	public Tradable CreateNewTradableHero(Unit unit)
	{
		return this.CreateNewTradableUnit(new TradableHero(), unit, TradableHero.ReadOnlyCategory);
	}

	public Tradable CreateNewTradableUnit(Unit unit)
	{
		return this.CreateNewTradableUnit(new TradableUnit(), unit, TradableUnit.ReadOnlyCategory);
	}

	public Tradable CreateNewTradableResources(StaticString resourceName, float quantity)
	{
		TradableResource tradable = new TradableResource();
		tradable.ResourceName = resourceName;
		return this.PlaceOnMarket(tradable, "TradableResource" + (string)resourceName, quantity);
	}

	/// <summary>
	/// Takes off the market the tradables that stayed longer than their category allows.
	/// </summary>
	public void Collect()
	{
		foreach (Tradable tradable in this.tradables.Values.ToArray())
		{
			int lifeTime = tradable.TradableCategoryDefinition.MaximumLifeTimeOnMarket;
			if (lifeTime <= 0 || this.Turn - tradable.TurnWhenFirstPlacedOnMarket < lifeTime)
			{
				continue;
			}
			if (tradable is TradableUnit)
			{
				Unit unit;
				this.units.TryGetValue((ulong)((TradableUnit)tradable).GameEntityGUID, out unit);
				this.CollectTradableUnit((TradableUnit)tradable, unit, -1);
			}
			else if (tradable is TradableBooster)
			{
				this.CollectTradableBooster((TradableBooster)tradable);
			}
			else if (tradable is TradableResource)
			{
				this.CollectTradableResource((TradableResource)tradable);
			}
		}
	}

	public bool CollectTradableBooster(TradableBooster tradableBooster)
	{
		return this.Remove(tradableBooster);
	}

	/// <summary>
	/// The unit of a collected tradable leaves the game.
	/// </summary>
	public bool CollectTradableUnit(TradableUnit tradableUnit, Unit unit, int empireIndex)
	{
		if (unit != null)
		{
			this.units.Remove((ulong)unit.GUID);
			unit.Dispose();
		}
		return this.Remove(tradableUnit);
	}

	public bool CollectTradableResource(TradableResource tradableResource)
	{
		return this.Remove(tradableResource);
	}

	/// <summary>
	/// The market as bytes: the next UID, the category tendencies and the tradables (type and data).
	/// </summary>
	public byte[] DumpAsBytes()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(this.nextUID);
			writer.Write(this.tendencies.Count);
			foreach (KeyValuePair<StaticString, TradableCategoryTendency> tendency in this.tendencies)
			{
				writer.Write((string)tendency.Key);
				writer.Write(tendency.Value.Value);
			}
			writer.Write(this.tradables.Count);
			foreach (Tradable tradable in this.tradables.Values)
			{
				writer.Write(tradable.GetType().AssemblyQualifiedName);
				tradable.Serialize(writer);
			}
			writer.Flush();
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Puts in place the market that DumpAsBytes wrote (a joining peer takes the server's market).
	/// </summary>
	public void LoadFromBytes(byte[] bytes)
	{
		this.tradables.Clear();
		this.tendencies.Clear();
		BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
		this.nextUID = reader.ReadUInt64();
		for (int count = reader.ReadInt32(); count > 0; count--)
		{
			this.GetOrCreateTendency(reader.ReadString()).Value = reader.ReadSingle();
		}
		for (int count = reader.ReadInt32(); count > 0; count--)
		{
			Tradable tradable = (Tradable)Activator.CreateInstance(Type.GetType(reader.ReadString()));
			tradable.Deserialize(reader);
			this.tradables.Add(tradable.UID, tradable);
		}
	}

	public ReadOnlyCollection<TradableTransaction> GetPastTransactions()
	{
		return this.pastTransactions.AsReadOnly();
	}

	public void NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, ITradable tradable, float quantity, float price)
	{
		string guiElementName;
		tradable.TryGuiElementName(empire, out guiElementName);
		TradableTransaction transaction = new TradableTransaction(transactionType, (uint)empire.Index, (uint)this.Turn, guiElementName, quantity, price);
		this.pastTransactions.Add(transaction);
		if (this.TransactionComplete != null)
		{
			this.TransactionComplete(this, new TradableTransactionCompleteEventArgs(transaction));
		}
	}

	/// <summary>
	/// Each category's tendency goes back toward zero by its part of the decay (as sensitive as the category is to
	/// depreciation).
	/// </summary>
	public void OnBeginTurn()
	{
		IDatabase<TradableCategoryDefinition> definitions = Databases.GetDatabase<TradableCategoryDefinition>(false);
		foreach (KeyValuePair<StaticString, TradableCategoryTendency> tendency in this.tendencies)
		{
			TradableCategoryDefinition definition;
			float sensitivity = (definitions != null && definitions.TryGetValue(tendency.Key, out definition)) ? definition.SensitivityToDepreciation : 1f;
			tendency.Value.Value -= tendency.Value.Value * System.Math.Min(1f, TradeManager.TendencyDecay * sensitivity);
			tendency.Value.Flags = 0;
		}
	}

	/// <summary>
	/// Reads what WriteXml wrote. A unit on sale belongs to no empire: its design is the database's of its name, and is
	/// the design of its tradable's barcode; each tradable is made of the class its element is named after.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		this.nextUID = reader.GetAttribute<ulong>("NextUID");
		reader.ReadStartElement();
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Tendencies");
		for (int index = 0; index < count; index++)
		{
			TradableCategoryTendency tendency = this.GetOrCreateTendency(reader.GetAttribute("Name"));
			tendency.Value = reader.GetAttribute<float>("Value");
			tendency.Flags = reader.GetAttribute<int>("Flags");
			reader.ReadStartElement("Tendency");
		}
		reader.ReadEndElement("Tendencies");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Units");
		for (int index = 0; index < count; index++)
		{
			Unit unit = new Unit(reader.GetAttribute<ulong>("GUID"));
			unit.UnitDesign = Databases.GetDatabase<UnitDesign>(false).GetValue(reader.GetAttribute("UnitDesign"));
			reader.ReadElementSerializable(ref unit);
			this.ReplicateUnit(unit);
		}
		reader.ReadEndElement("Units");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Tradables");
		for (int index = 0; index < count; index++)
		{
			reader.Reader.MoveToContent();
			Tradable tradable = (Tradable)Activator.CreateInstance(typeof(Tradable).Assembly.GetType(reader.Reader.Name));
			reader.ReadElementSerializable(ref tradable);
			this.tradables.Add(tradable.UID, tradable);
			Unit unit;
			if (tradable is TradableUnit && this.units.TryGetValue((ulong)((TradableUnit)tradable).GameEntityGUID, out unit))
			{
				this.unitDesigns[((TradableUnit)tradable).Barcode] = unit.UnitDesign;
			}
		}
		reader.ReadEndElement("Tradables");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("PastTransactions");
		for (int index = 0; index < count; index++)
		{
			this.pastTransactions.Add(reader.ReadElementSerializable<TradableTransaction>());
		}
		reader.ReadEndElement("PastTransactions");
	}

	public void ReplicateUnit(Unit unit)
	{
		this.units[(ulong)unit.GUID] = unit;
	}

	public void ReplicateUnitDesign(UnitDesign unitDesign)
	{
		this.unitDesigns[unitDesign.Barcode] = unitDesign;
	}

	public void SetTendency(StaticString tradableCategoryName, float tendency)
	{
		TradableCategoryTendency state = this.GetOrCreateTendency(tradableCategoryName);
		if (state.Value != tendency)
		{
			state.Flags |= TradableCategoryTendency.HasChangedThisTurn;
		}
		state.Value = tendency;
		state.Flags |= TradableCategoryTendency.HasBeenUpdatedThisTurn;
	}

	/// <summary>
	/// Takes a quantity off a tradable; the tradable leaves the market when none is left.
	/// </summary>
	public bool TryConsumeTradable(ulong uid, float quantity)
	{
		Tradable tradable;
		if (!this.tradables.TryGetValue(uid, out tradable) || quantity <= 0f || tradable.Quantity < quantity)
		{
			return false;
		}
		tradable.Quantity -= quantity;
		tradable.TurnWhenLastExchangedOnMarket = this.Turn;
		tradable.TurnWhenLastHitOnMarket = this.Turn;
		if (tradable.Quantity <= 0f)
		{
			this.Remove(tradable);
		}
		else
		{
			this.OnCollectionChange(tradable.TradableCategoryDefinition);
		}
		return true;
	}

	/// <summary>
	/// Hands a quantity of a tradable to an empire, then takes it off the market; nothing is taken when the empire
	/// cannot receive it.
	/// </summary>
	public bool TryConsumeTradableAndAllocateTo(ulong uid, float quantity, Empire empire, params object[] parameters)
	{
		ITradable tradable;
		if (!this.TryReserveTradable(uid, quantity, out tradable) || !((Tradable)tradable).TryAllocateTo(empire, quantity, parameters))
		{
			return false;
		}
		return this.TryConsumeTradable(uid, quantity);
	}

	public bool TryGetTradableByUID(ulong uid, out ITradable tradable)
	{
		Tradable value;
		bool found = this.tradables.TryGetValue(uid, out value);
		tradable = value;
		return found;
	}

	public bool TryGetTradableCategories(out List<TradableCategoryDefinition> tradableCategoryDefinitions)
	{
		IDatabase<TradableCategoryDefinition> definitions = Databases.GetDatabase<TradableCategoryDefinition>(false);
		tradableCategoryDefinitions = (definitions == null) ? new List<TradableCategoryDefinition>() : definitions.GetValues().ToList();
		return tradableCategoryDefinitions.Count > 0;
	}

	public bool TryGetTradableCategoryState(StaticString tradableCategoryName, out TradableCategoryTendency state)
	{
		return this.tendencies.TryGetValue(tradableCategoryName, out state);
	}

	/// <summary>
	/// The tradables of a category, named by the category's name (a hero's category is not the unit category it derives from).
	/// </summary>
	public bool TryGetTradables(StaticString tradableCategoryName, out List<ITradable> tradables)
	{
		tradables = this.tradables.Values.Where(tradable => tradable.TradableCategoryDefinition.Name == tradableCategoryName).Cast<ITradable>().ToList();
		return tradables.Count > 0;
	}

	/// <summary>
	/// The unit that a tradable held, given to who takes it.
	/// </summary>
	public bool TryRetrieveUnit(GameEntityGUID gameEntityGUID, out Unit unit)
	{
		if (this.units.TryGetValue((ulong)gameEntityGUID, out unit))
		{
			this.units.Remove((ulong)gameEntityGUID);
			return true;
		}
		return false;
	}

	public bool TryRetrieveUnitDesign(ulong barcode, out UnitDesign unitDesign)
	{
		return this.unitDesigns.TryGetValue(barcode, out unitDesign);
	}

	public bool TryReserveTradable(ulong uid, float quantity, out ITradable tradable)
	{
		Tradable value;
		if (this.tradables.TryGetValue(uid, out value) && quantity > 0f && value.Quantity >= quantity)
		{
			tradable = value;
			return true;
		}
		tradable = null;
		return false;
	}

	/// <summary>
	/// Moves a category's tendency by a quantity bought (positive) or sold (negative), each item by the registry's
	/// Gameplay/Tradables/TendencyByQuantity as sensitive as the category is to inflation, and answers the new tendency.
	/// </summary>
	public float UpdateTendency(TradableCategoryDefinition tradableCategoryDefinition, float amount)
	{
		float byQuantity = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Tradables/TendencyByQuantity", 0.01f);
		TradableCategoryTendency state = this.GetOrCreateTendency(tradableCategoryDefinition.Name);
		this.SetTendency(tradableCategoryDefinition.Name, state.Value + amount * byQuantity * tradableCategoryDefinition.SensitivityToInflation);
		return state.Value;
	}

	/// <summary>
	/// Writes the next UID, each category's tendency, the units on sale, the tradables (each by its own WriteXml, under
	/// its class's name) and the past transactions.
	/// </summary>
	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", this.GetType().AssemblyQualifiedName);
		writer.WriteAttributeString<ulong>("NextUID", this.nextUID);
		writer.WriteStartElement("Tendencies");
		writer.WriteAttributeString("Count", this.tendencies.Count);
		foreach (KeyValuePair<StaticString, TradableCategoryTendency> tendency in this.tendencies)
		{
			writer.WriteStartElement("Tendency");
			writer.WriteAttributeString<string>("Name", tendency.Key);
			writer.WriteAttributeString("Value", tendency.Value.Value);
			writer.WriteAttributeString("Flags", tendency.Value.Flags);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		TradeManager.WriteElements(writer, "Units", this.units.Values);
		TradeManager.WriteElements(writer, "Tradables", this.tradables.Values);
		TradeManager.WriteElements(writer, "PastTransactions", this.pastTransactions);
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.Clear();
	}

	private Tradable CreateNewTradableUnit(TradableUnit tradable, Unit unit, StaticString tradableCategoryName)
	{
		tradable.Barcode = unit.UnitDesign.Barcode;
		tradable.GameEntityGUID = unit.GUID;
		tradable.Level = (short)unit.Level;
		tradable.Value = TradableUnit.GetValue(unit);
		this.ReplicateUnit(unit);
		this.ReplicateUnitDesign(unit.UnitDesign);
		return this.PlaceOnMarket(tradable, tradableCategoryName, 1f);
	}

	private TradableCategoryTendency GetOrCreateTendency(StaticString tradableCategoryName)
	{
		TradableCategoryTendency state;
		if (!this.tendencies.TryGetValue(tradableCategoryName, out state))
		{
			state = new TradableCategoryTendency();
			this.tendencies.Add(tradableCategoryName, state);
		}
		return state;
	}

	private void OnCollectionChange(TradableCategoryDefinition tradableCategoryDefinition)
	{
		if (this.CollectionChange != null)
		{
			List<ITradable> tradables;
			this.TryGetTradables(tradableCategoryDefinition.Name, out tradables);
			this.CollectionChange(this, new TradableCollectionChangeEventArgs(tradableCategoryDefinition.Name, tradables));
		}
	}

	/// <summary>
	/// A new tradable of a category of the database; one that stacks joins a lot of its kind already on sale.
	/// </summary>
	private Tradable PlaceOnMarket(Tradable tradable, StaticString tradableCategoryName, float quantity)
	{
		TradableCategoryDefinition tradableCategoryDefinition;
		if (!Databases.GetDatabase<TradableCategoryDefinition>(false).TryGetValue(tradableCategoryName, out tradableCategoryDefinition))
		{
			Cyrotor.Diagnostics.Diagnostics.LogError("No tradable category is named {0}.", tradableCategoryName);
			return null;
		}
		tradable.TradableCategoryDefinition = tradableCategoryDefinition;
		tradable.Quantity = quantity;
		tradable.TurnWhenFirstPlacedOnMarket = this.Turn;
		tradable.TurnWhenLastExchangedOnMarket = this.Turn;
		tradable.TurnWhenLastHitOnMarket = this.Turn;
		ITradableWithStacking stacking = tradable as ITradableWithStacking;
		Tradable lot = (stacking == null) ? null : this.tradables.Values.FirstOrDefault(other => other is ITradableWithStacking && ((ITradableWithStacking)other).TryStack(stacking));
		if (lot == null)
		{
			tradable.UID = this.nextUID++;
			this.tradables.Add(tradable.UID, tradable);
			lot = tradable;
		}
		this.OnCollectionChange(tradableCategoryDefinition);
		return lot;
	}

	private bool Remove(Tradable tradable)
	{
		if (tradable == null || !this.tradables.Remove(tradable.UID))
		{
			return false;
		}
		this.OnCollectionChange(tradable.TradableCategoryDefinition);
		return true;
	}

	internal static void WriteElements<T>(XmlWriter writer, string name, ICollection<T> values) where T : IXmlSerializable
	{
		writer.WriteStartElement(name);
		writer.WriteAttributeString("Count", values.Count);
		foreach (T value in values)
		{
			T element = value;
			writer.WriteElementSerializable(ref element);
		}
		writer.WriteEndElement();
	}
}
