/*
 * Passes a constructible element whose subcategory equals the configured one, with the XML
 * attribute feeding the StaticString through a string property.
 */
using Cyrotor;
using System.Xml.Serialization;

public class QuestFilterConstructibleElementBySubCategory
{
	[XmlIgnore]
	public StaticString SubCategory
	{
		get;
		protected set;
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

	public QuestFilterConstructibleElementBySubCategory()
	{
	}

	public bool Check(ConstructibleElement constructibleElement)
	{
		// With no subcategory set, every element passes.
		return StaticString.IsNullOrEmpty(this.SubCategory) || !(constructibleElement.SubCategory != this.SubCategory);
	}
}
