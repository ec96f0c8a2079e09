/*
 * Represents a quantity of one named resource on the market. Its price comes from a category
 * definition whose key is "TradableResource" followed by the resource name; no per-item value is
 * used, and sales taxes are applied on top. Delivery moves the quantity through the buying
 * empire's treasury. Two lots merge when both the category and the resource name match. Save/load
 * appends only the resource name after the base fields.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class TradableResource : Tradable, IXmlSerializable, ITradableWithStacking
{
    public TradableResource()
    {
    }

    public StaticString ResourceName { get; set; }

    public static float GetPriceWithSalesTaxes(StaticString resourceName, TradableTransactionType transactionType, Empire empire, float quantity = 1f)
    {
        TradableCategoryDefinition tradableCategoryDefinition;
        IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
        // For a resource named X the lookup key is "TradableResourceX"; a resource without such a
        // definition is priced at 0.
        StaticString staticString = "TradableResource" + (string)resourceName;
        if (database.TryGetValue(staticString, out tradableCategoryDefinition))
        {
            // The value argument is 0 because the resource price depends only on its category
            // definition.
            float unitPrice = Tradable.GetUnitPrice(tradableCategoryDefinition, 0f);
            return Tradable.ApplySalesTaxes(unitPrice * quantity, transactionType, empire);
        }
        return 0f;
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.ResourceName = reader.ReadString();
    }

    public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
    {
        if (empire == null)
        {
            throw new NullReferenceException("empire");
        }
        DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
        if (agency != null)
        {
            // Resources are transferred into the empire's own simulation object, and the
            // treasury's result is returned as is.
            return agency.TryTransferResources((SimulationObject)(SimulationObjectWrapper)empire, this.ResourceName, quantity);
        }
        return false;
    }

    public override bool TryGuiElementName(Empire empire, out string guiElementName)
    {
        // The raw resource name serves as the GUI element name, so this method always succeeds.
        guiElementName = (string)this.ResourceName;
        return true;
    }

    /// <summary>
    /// Merges other into this lot and leaves other unchanged. It returns false for null input, a
    /// different tradable type, or a different category or resource name.
    /// </summary>
    public virtual bool TryStack(ITradableWithStacking other)
    {
        if (other == null)
        {
            return false;
        }
        TradableResource resource = other as TradableResource;
        if (resource == null)
        {
            return false;
        }
        if (resource.TradableCategoryDefinition.Name != this.TradableCategoryDefinition.Name)
        {
            return false;
        }
        if (resource.ResourceName != this.ResourceName)
        {
            return false;
        }
        // Quantities add and the higher value is kept: 10 at value 3 stacked with 5 at value 4
        // gives 15 at value 4.
        this.Quantity += resource.Quantity;
        if (resource.Value != this.Value)
        {
            this.Value = Math.Max(this.Value, resource.Value);
        }
        return true;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // Reads the element that WriteXml writes after the base fields.
        this.ResourceName = reader.ReadElementString("ResourceName");
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        // Written after the base fields, matching the read order in Deserialize.
        writer.Write((string)this.ResourceName);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteElementString<StaticString>("ResourceName", this.ResourceName);
    }
}
