/*
 * A droppable reward of a quantity of a named resource. Allocation asks the empire's treasury to
 * transfer ResourceName and Quantity to that empire, and the name and quantity round-trip through
 * both XML and a binary form. The display members are resolved on demand from the name: the
 * definition comes from its database, the localized title from the GUI element database, the
 * symbol from the GUI service, and the tooltip class from the definition's type.
 * ComputeDroppableTooltipContent combines these into a tooltip.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using StaticString = Cyrotor.StaticString;
using Cyrotor.Unity.Simulation;

public class DroppableResource : Droppable, IDroppableWithRewardAllocation
{
	/// <summary>
	/// Cached localized name; an empty value means it has not been resolved yet.
	/// </summary>
	private string localizedResourceName;

	/// <summary>
	/// Cached formatted symbol; an empty value means it has not been formatted yet.
	/// </summary>
	private string symbol;

	/// <summary>
	/// Explicit tooltip class; when unset, TooltipClass derives one from the resource type.
	/// </summary>
	private string tooltipClass;

	private ResourceDefinition resourceDefinition;

	public DroppableResource()
	{
		localizedResourceName = string.Empty;
		symbol = string.Empty;
		resourceDefinition = null;
	}

	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		var departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury != null)
		{
			// An empire without a treasury agency gets nothing and no error is raised; the result
			// of TryTransferResources is not checked.
			departmentOfTheTreasury.TryTransferResources(empire, ResourceName, Quantity);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		// Only the start element is consumed here, and the children must come in the order
		// ResourceName, then Quantity.
		reader.ReadStartElement();
		ResourceName = reader.ReadElementString("ResourceName");
		Quantity = reader.ReadElementString<int>("Quantity");
	}

	public override void WriteXml(XmlWriter writer)
	{
		// Writes the two elements in the order ReadXml reads them.
		writer.WriteElementString("ResourceName", ResourceName);
		writer.WriteElementString<int>("Quantity", Quantity);
	}

	public override string TooltipClass
	{
		get
		{
			// Only the Strategic and Luxury types yield a class; for any other type the field
			// stays empty and the derivation is repeated on the next read.
			if (string.IsNullOrEmpty(tooltipClass) && ResourceDefinition != null)
			{
				if (ResourceDefinition.ResourceType == global::ResourceDefinition.Type.Strategic)
				{
					tooltipClass = "StrategicResource";
				}
				else if (ResourceDefinition.ResourceType == global::ResourceDefinition.Type.Luxury)
				{
					tooltipClass = "LuxuryResource";
				}
			}
			return tooltipClass;
		}
		set
		{
			tooltipClass = value;
		}
	}

	[XmlIgnore]
	public StaticString GuiLocalizedName
	{
		get { return LocalizedResourceName; }
	}

	[XmlIgnore]
	public StaticString GuiSymbol
	{
		get { return Symbol; }
	}

	[XmlIgnore]
	public ResourceDefinition ResourceDefinition
	{
		get
		{
			// Unlike the other on-demand members, this queries the database on every read while
			// ResourceName is set and overwrites any value given through the setter; with an empty
			// name it returns the last stored value.
			if (!string.IsNullOrEmpty(ResourceName))
			{
				IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
				database.TryGetValue(ResourceName, out resourceDefinition);
			}
			return resourceDefinition;
		}
		set
		{
			resourceDefinition = value;
		}
	}

	[XmlIgnore]
	public string LocalizedResourceName
	{
		get
		{
			if (string.IsNullOrEmpty(localizedResourceName))
			{
                IDatabase<Cyrotor.Unity.Gui.GuiElement> database = Databases.GetDatabase<Cyrotor.Unity.Gui.GuiElement>(false);
                Cyrotor.Unity.Gui.GuiElement guiElement;
				// The GUI element's title is localized; if no element is found or the result is
				// empty, the raw resource name is used instead.
				if (database != null && database.TryGetValue(ResourceName, out guiElement))
				{
					localizedResourceName = guiElement.Title;
					localizedResourceName = AgeLocalizer.Instance.LocalizeString(localizedResourceName);
				}
				if (string.IsNullOrEmpty(localizedResourceName))
				{
					localizedResourceName = ResourceName;
				}
			}
			return localizedResourceName;
		}
	}

	[XmlIgnore]
	public string Symbol
	{
		get
		{
			// The symbol is written into the field through ref; while the field stays empty, each
			// read formats it again.
			if (string.IsNullOrEmpty(symbol))
			{
				IGuiService service = Services.GetService<IGuiService>();
				if (!service.TryFormatSymbol(ResourceName, ref symbol, true))
				{
				}
			}
			return symbol;
		}
	}

	[XmlAttribute]
	public int Quantity { get; set; }

	[XmlAttribute("Name")]
	public string ResourceName { get; set; }

	public override void Deserialize(BinaryReader reader)
	{
		// Binary order is Quantity, then ResourceName, matching Serialize, so the two methods must
		// change together.
		Quantity = reader.ReadInt32();
		ResourceName = reader.ReadString();
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(Quantity);
		writer.Write(ResourceName);
	}

	public override void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire)
	{
		tooltip.Class = TooltipClass;
		// A resource without a tooltip class gets empty content, and ClientData is set only when
		// the definition resolves; otherwise the tooltip keeps its previous ClientData.
		if (string.IsNullOrEmpty(tooltip.Class))
		{
			tooltip.Content = string.Empty;
		}
		else
		{
			tooltip.Content = ResourceName;
		}
		if (this.ResourceDefinition != null)
		{
			tooltip.ClientData = new ResourceTooltipData(this.ResourceDefinition, empire);
		}
	}

	public override string ToString()
	{
		return string.Format("Droppable Resource (Name: '{0}', Quantity: {1}, Symbol: {2})", ResourceName, Quantity, Symbol);
	}
}
