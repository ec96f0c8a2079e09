/*
 * Passes a constructible element whose category equals the configured one; the string property
 * lets XML fill the StaticString.
 */
using Cyrotor;
using System.Xml.Serialization;

public class QuestFilterConstructibleElementByCategory
{
	[XmlIgnore]
	public StaticString Category
	{
		get;
		protected set;
	}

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

	public QuestFilterConstructibleElementByCategory()
	{
	}

	public bool Check(ConstructibleElement constructibleElement)
	{
		// An unset or empty category accepts every element.
		return StaticString.IsNullOrEmpty(this.Category) || !(constructibleElement.Category != this.Category);
	}
}
