/*
 * Describes a blueprint drop that extends a technology reference with the name of a constructible
 * item. The item name, its item definition, its localized title and its category symbol are
 * resolved lazily from databases and the GUI service and cached in fields. Each lookup is retried
 * while its result is still empty. The binary and XML forms add the blueprint name after the base
 * technology reference data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using System;
using System.Linq;
using System.Xml.Serialization;

public class DroppableBlueprint : DroppableReferenceTechnology
{
	private string localizedBlueprintName;

	private string symbol;

	private StaticString constructibleName;

	private ItemDefinition itemDefinition;

	[XmlIgnore]
	public StaticString GuiLocalizedConstructibleName
	{
		get
		{
			// Uses the GUI element's localized title when one exists and is not empty, and
			// otherwise falls back to the raw ConstructibleName. Once set, the cached value is
			// reused.
			if (string.IsNullOrEmpty(this.localizedBlueprintName))
			{
				IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
				GuiElement guiElement;
				if (database != null && database.TryGetValue(this.ConstructibleName, out guiElement))
				{
					this.localizedBlueprintName = guiElement.Title;
					this.localizedBlueprintName = AgeLocalizer.Instance.LocalizeString(this.localizedBlueprintName);
				}
				if (string.IsNullOrEmpty(this.localizedBlueprintName))
				{
					this.localizedBlueprintName = this.ConstructibleName;
				}
			}
			return new StaticString(this.localizedBlueprintName);
		}
	}

	[XmlIgnore]
	public string GUISymbol
	{
		get
		{
			// The symbol comes from the first descriptor whose Type is ItemCategory. If none is
			// found or formatting fails, symbol stays empty and the lookup runs again on the next
			// read.
			if (string.IsNullOrEmpty(this.symbol) && this.ItemDefinition != null)
			{
				SimulationDescriptor simulationDescriptor = this.ItemDefinition.Descriptors.FirstOrDefault(delegate(SimulationDescriptor match)
				{
					return match.Type == "ItemCategory";
				});
				if (simulationDescriptor != null)
				{
					IGuiService service = Services.GetService<IGuiService>();
					service.TryFormatSymbol(simulationDescriptor.Name, ref this.symbol);
				}
			}
			return this.symbol;
		}
	}

	[XmlIgnore]
	public StaticString ConstructibleName
	{
		get
		{
			// StaticString.Empty marks the name as not yet resolved; the constructor sets it, so
			// the first read builds the name from the XML attribute value.
			if (constructibleName == StaticString.Empty)
			{
				constructibleName = new StaticString(XmlSerializableBlueprintName);
			}
			return constructibleName;
		}
		private set
		{
			this.constructibleName = value;
		}
	}

	[XmlAttribute("ConstructibleName")]
	public string XmlSerializableBlueprintName
	{
		get;
		set;
	}

	[XmlIgnore]
	public ItemDefinition ItemDefinition
	{
		get
		{
			// A failed lookup leaves the field null, so the database is queried again on each
			// access until a match is found or a value is assigned through the setter.
			if (this.itemDefinition == null && !string.IsNullOrEmpty(this.ConstructibleName))
			{
				IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>(false);
                database.TryGetValue(this.ConstructibleName, out this.itemDefinition);
			}
			return this.itemDefinition;
		}
		set
		{
			this.itemDefinition = value;
		}
	}

	public DroppableBlueprint()
	{
		// This runs after the base constructor, so it replaces the TechnologyConstructible tooltip
		// class set there.
		this.TooltipClass = "Constructible";
		this.constructibleName = StaticString.Empty;
		this.itemDefinition = null;
	}

	public override void ReadXml(XmlReader reader)
	{
		// The base reads the start element and ReferenceName, and the blueprint name element must
		// follow them, in the same order WriteXml writes them.
		base.ReadXml(reader);
		this.XmlSerializableBlueprintName = reader.ReadElementString("XmlSerializableBlueprintName");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString("XmlSerializableBlueprintName", this.XmlSerializableBlueprintName);
	}

	public override void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire)
	{
		tooltip.Class = this.TooltipClass;
		tooltip.Content = this.ConstructibleName;
        // ClientData is only assigned when an item definition was found; otherwise the tooltip's
        // existing client data is left as it was.
        if (this.ItemDefinition != null)
		{
			tooltip.ClientData = new ConstructibleTooltipData(empire, null, this.ItemDefinition);
		}
	}

    public override string ToString()
    {
        return string.Format("Droppable Blueprint (Technology Name: {0}, Blueprint Name: {1})", this.Name, this.ConstructibleName);
    }

    public override void Serialize(System.IO.BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.ConstructibleName);
    }

    public override void Deserialize(System.IO.BinaryReader reader)
    {
        base.Deserialize(reader);
        // Sets the resolved name directly, read after the base technology name in the order
        // Serialize writes them.
        this.ConstructibleName = reader.ReadString();
    }
}
