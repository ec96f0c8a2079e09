/*
 * Base for datatable victory conditions: Category and SubCategory are loaded from XML attributes
 * of the same names, and subclasses supply Evaluate over loosely typed arguments.
 */
using Cyrotor;
using System.Xml.Serialization;

public abstract class VictoryCondition : DatatableElement
{
	public static readonly StaticString ReadOnlyDefeat = new StaticString("Defeat");
	public static readonly StaticString ReadOnlyVictory = new StaticString("Victory");

	[XmlIgnore]
	public virtual StaticString Category
	{
		get;
		protected set;
	}

	[XmlIgnore]
	public string SubCategory
	{
		get;
		set;
	}

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			// StaticString converts to and from string here, so the attribute round-trips through
			// Category.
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

	public abstract bool Evaluate(params object[] parameters);
}
