/*
 * Defines a technology read from XML. Its category and subcategory are not stored; they come from
 * an ICategoryProvider. That provider is the UnlockCategoryOverride element when present, and
 * otherwise the first constructible element the technology unlocks. The provider is looked up on
 * the first read of either property and cached in overridedCategoryProvider. When no provider is
 * found, both properties return empty and the lookup repeats on every read.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;

[Serializable]
public class TechnologyDefinition : DepartmentOfScience.ConstructibleElement
{
	[XmlElement("UnlockCategoryOverride")]
	public TechnologyDefinition.CategoryProvider UnlockCategoryOverride { get; set; }

    [XmlIgnore]
    public override StaticString Category
    {
        get
        {
            if (overridedCategoryProvider == null)
            {
                overridedCategoryProvider = GetUnlockCategoryProvider();
            }
            if (overridedCategoryProvider != null)
            {
                return overridedCategoryProvider.Category;
            }
            return StaticString.Empty;
        }
        // Assignments are ignored, so the provider is the only source of the value.
        protected set
        {
        }
    }

    [XmlIgnore]
    public override StaticString SubCategory
    {
        get
        {
            if (this.overridedCategoryProvider == null)
            {
                this.overridedCategoryProvider = GetUnlockCategoryProvider();
            }
            if (this.overridedCategoryProvider != null)
            {
                return overridedCategoryProvider.SubCategory;
            }
            return StaticString.Empty;
        }
        protected set
        {
        }
    }

	[XmlAttribute("Visibility")]
	public TechnologyDefinitionVisibility Visibility { get; set;}

	private ICategoryProvider GetUnlockCategoryProvider()
	{
		if (UnlockCategoryOverride != null)
		{
			return UnlockCategoryOverride;
		}
		// Only the first unlocked element is used, and the finally block disposes the enumerator
		// even when the method returns early.
		IEnumerable<ConstructibleElement> unlocksByTechnology = GetUnlocksByTechnology();
		if (unlocksByTechnology != null)
		{
			IEnumerator<ConstructibleElement> enumerator = unlocksByTechnology.GetEnumerator();
			try
			{
				if (enumerator.MoveNext())
				{
					ConstructibleElement constructibleElement = enumerator.Current;
					return constructibleElement;
				}
			}
			finally
			{
				enumerator.Dispose();
			}
		}
		return null;
	}

	public TechnologyDefinition()
	{
		// Sets the defaults: visible, empire default class, and the Technology tooltip class.
		this.Visibility = TechnologyDefinitionVisibility.Visible;
		base.DefaultClass = "ClassEmpire";
		base.TooltipClass = TechnologyDefinition.ReadOnlyCategory;
	}

	/// <summary>
	/// Category source read from XML: the string attributes Category and SubCategory are stored as
	/// StaticString values.
	/// </summary>
	public class CategoryProvider : ICategoryProvider
	{
        [XmlIgnore]
        public StaticString Category { get; set; }

        [XmlIgnore]
        public StaticString SubCategory { get; set; }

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
	}

	public static readonly string ReadOnlyCategory = "Technology";

	public static readonly string ReadOnlyDefaultClass = "ClassEmpire";

    private ICategoryProvider overridedCategoryProvider;
}
