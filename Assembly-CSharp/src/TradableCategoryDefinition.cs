/*
 * Describes one tradable category's market settings, read from XML data. These are the lifetime
 * and occurrence limits, stack size, reference price and sensitivities, plus a category and
 * subcategory held as StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;

public class TradableCategoryDefinition : DatatableElement, IDatatableElementWithCategory, ICategoryProvider
{
	[XmlIgnore]
	public StaticString Category { get; protected set; }

	[XmlElement]
	public int MaximumLifeTimeOnMarket { get; set; }

	[XmlElement]
	public int MaximumNumberOfOccurencesOnMarket { get; set; }

	[XmlElement]
	public float SensitivityToDepreciation { get; set; }

	[XmlElement]
	public float SensitivityToInflation { get; set; }

	[XmlElement]
	public float SensitivityToTendency { get; set; }

	[XmlElement]
	public int MaximumStackSize { get; set; }

	[XmlIgnore]
	public virtual StaticString SubCategory { get; protected set; }

	[XmlElement("ReferencePrice")]
	public float ReferencePrice { get; set; }

	[XmlElement]
	public float ValueModifier { get; set; }

	/// <summary>
	/// The XML attribute is a plain string; this property converts it to and from the StaticString
	/// Category, and the SubCategory property below does the same.
	/// </summary>
	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}
		set
		{
			this.Category = value;
		}
	}

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return this.SubCategory;
		}
		set
		{
			this.SubCategory = value;
		}
	}

	public TradableCategoryDefinition()
	{
		// If the XML omits them, sensitivities and ValueModifier stay at 1 while the other numbers
		// stay at 0.
		this.SensitivityToDepreciation = 1f;
		this.SensitivityToInflation = 1f;
		this.SensitivityToTendency = 1f;
		this.ValueModifier = 1f;
	}
}
