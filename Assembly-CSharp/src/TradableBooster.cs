using System.IO;
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A quantity of boosters of one definition on the market, priced by the category "TradableBooster" followed by the
/// definition's name. A bought booster is activated on the buying empire; two lots of one definition merge.
/// </summary>
public class TradableBooster : Tradable, ITradableWithStacking
{
	public TradableBooster()
	{
	}

	public StaticString BoosterDefinitionName { get; set; }

	public GameEntityGUID[] GameEntityGUIDs { get; set; }

	public static float GetPriceWithSalesTaxes(StaticString boosterDefinitionName, TradableTransactionType transactionType, Empire empire, float quantity = 1f)
	{
		TradableCategoryDefinition tradableCategoryDefinition;
		if (Databases.GetDatabase<TradableCategoryDefinition>(false).TryGetValue("TradableBooster" + (string)boosterDefinitionName, out tradableCategoryDefinition))
		{
			return Tradable.ApplySalesTaxes(Tradable.GetUnitPrice(tradableCategoryDefinition, 0f) * quantity, transactionType, empire);
		}
		return 0f;
	}

	/// <summary>
	/// Each booster bought is activated on the empire by its planification department, with a GUID of the lot when it
	/// holds one.
	/// </summary>
	public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
	{
		BoosterDefinition boosterDefinition;
		DepartmentOfPlanificationAndDevelopment agency = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		IGameService gameService = Services.GetService<IGameService>();
		if (agency == null || gameService == null || !Databases.GetDatabase<BoosterDefinition>(false).TryGetValue(this.BoosterDefinitionName, out boosterDefinition))
		{
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		for (int index = 0; index < (int)quantity; index++)
		{
			GameEntityGUID guid = (this.GameEntityGUIDs != null && index < this.GameEntityGUIDs.Length) ? this.GameEntityGUIDs[index] : gameEntityRepositoryService.GenerateGUID();
			agency.ActivateBooster(boosterDefinition, empire, guid);
		}
		return true;
	}

	public override bool TryGuiElementName(Empire empire, out string guiElementName)
	{
		guiElementName = (string)this.BoosterDefinitionName;
		return true;
	}

	public virtual bool TryStack(ITradableWithStacking other)
	{
		TradableBooster booster = other as TradableBooster;
		if (booster == null || booster.BoosterDefinitionName != this.BoosterDefinitionName)
		{
			return false;
		}
		this.Quantity += booster.Quantity;
		return true;
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.BoosterDefinitionName = reader.ReadString();
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write((string)this.BoosterDefinitionName);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.BoosterDefinitionName = reader.ReadElementString("BoosterDefinitionName");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<string>("BoosterDefinitionName", this.BoosterDefinitionName);
	}
}
