/*
 * Presents a list of constructible elements and the technology that unlocks them as a single
 * tooltip source. Category and SubCategory are shared only when every element agrees; otherwise
 * they come back empty. Equipment, attributes, abilities, battle action and descriptors forward to
 * the first element when it implements the matching interface, and return a default otherwise.
 * Title and icon fall back to GUI lookups, first by element name and then by technology name.
 * ToList splits the wrapper into one ordinary tooltip data object per element.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class MultipleConstructibleTooltipData : IUnitAbilityController, IAttributeFeatureProvider, IBattleActionProvider, ICategoryProvider, ICostFeatureProvider, IDescriptorEffectProvider, IEquipmentProvider, IImageFeatureProvider, ITitleFeatureProvider
{
	private List<ConstructibleElement> constructibleElements;

	private TechnologyDefinition technologyDefinition;

	private SimulationObjectWrapper context;

	private Empire empire;
    
    /// <summary>
    /// Wraps the single element in a new list, so Count is 1 and Title can use the element's own
    /// GUI title.
    /// </summary>
    public MultipleConstructibleTooltipData(Empire empire, SimulationObjectWrapper context, ConstructibleElement constructibleElements, TechnologyDefinition technologyDefinition)
		: this()
	{
		this.empire = empire;
		this.context = context;
		this.constructibleElements = new List<ConstructibleElement>();
        this.constructibleElements.Add(constructibleElements);
		this.technologyDefinition = technologyDefinition;
	}
    
    /// <summary>
    /// Keeps the caller's list reference, so later changes to that list show up here. Most members
    /// index element 0, so the list must not be empty.
    /// </summary>
    public MultipleConstructibleTooltipData(Empire empire, SimulationObjectWrapper context, List<ConstructibleElement> constructibleElements, TechnologyDefinition technologyDefinition)
		: this()
	{
		this.empire = empire;
		this.context = context;
		this.constructibleElements = constructibleElements;
		this.technologyDefinition = technologyDefinition;
	}

	public MultipleConstructibleTooltipData()
	{
	}

	~MultipleConstructibleTooltipData()
	{
	}

	public XmlNamedReference BattleActionName
	{
		get
		{
			if (this.Constructible is IBattleActionProvider)
			{
				return (this.Constructible as IBattleActionProvider).BattleActionName;
			}

			return null;
		}
	}

	public StaticString Category
	{
		get
		{
            // Compares neighbouring pairs. For categories A, A, B, pair (0,1) matches and pair
            // (1,2) differs, so the result is empty. A null element anywhere also gives empty when
            // Count is above 1. With one element the loop is skipped and element 0's category is
            // returned, even if it is null.
            if (constructibleElements.Count > 1) {
                for (int i = 0; i < constructibleElements.Count - 1; i++) {
					if (constructibleElements[i] == null 
                        || constructibleElements[i + 1] == null 
                        || constructibleElements[i].Category != constructibleElements[i + 1].Category) {
                        return StaticString.Empty;
                    }
                }
            }
			return constructibleElements[0].Category;
		}
	}

	public ConstructibleElement Constructible
	{
		get
		{
			return constructibleElements[0];
		}
	}

	public SimulationObjectWrapper Context
	{
		get
		{
			return this.context;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
            // This is the only member that checks for a null list; the others index it directly
            // and would throw.
            if (constructibleElements == null) {
                return StaticString.Empty;
            }
			return constructibleElements[0].DefaultClass;
		}
	}

	public Empire Empire
	{
		get
		{
			return this.empire;
		}
	}

	public StaticString SubCategory
	{
		get
		{
            // Follows the same pairwise rule as Category, applied to SubCategory.
            if (constructibleElements.Count > 1) {
                for (int i = 0; i < constructibleElements.Count - 1; i++) {
					if (constructibleElements[i] == null 
                        || constructibleElements[i + 1] == null 
                        || constructibleElements[i].SubCategory != constructibleElements[i + 1].SubCategory) {
                        return StaticString.Empty;
                    }
                }
            }
			return constructibleElements[0].SubCategory;
		}
	}

	public TechnologyDefinition TechnologyDefinition
	{
		get
		{
			return this.technologyDefinition;
		}
	}

	public string Title
	{
		get
		{
			IGuiService service = Services.GetService<IGuiService>();
			GuiElement element;
			// An element's GUI title is used only when exactly one element is wrapped. With
			// several, the technology's GUI title is used, and failing that its raw name.
			if (this.Constructible != null && constructibleElements.Count == 1 && service.GuiPanelHelper.TryGetGuiElement(this.Constructible.Name, out element))
			{
				return element.Title;
			}

			if (service.GuiPanelHelper.TryGetGuiElement(this.technologyDefinition.Name, out element))
			{
				return element.Title;
			}
			return this.technologyDefinition.Name;
		}
	}

	public UnitEquipmentSet UnitEquipmentSet
	{
		get
		{
			if (this.Constructible is IEquipmentProvider)
			{
				return (this.Constructible as IEquipmentProvider).UnitEquipmentSet;
			}

			// Returns an empty set rather than null, so callers can enumerate it without a check.
			return new UnitEquipmentSet();
		}
	}

	public float GetAttributeValue(StaticString attributeName)
	{
		if (this.Constructible is IAttributeFeatureProvider)
		{
			return (this.Constructible as IAttributeFeatureProvider).GetAttributeValue(attributeName);
		}

		return 0f;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Element 0 itself may be null, since the list's contents are never checked.
		if (this.Constructible == null)
		{
			return null;
		}

		return this.Constructible.Descriptors;
	}

	public bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
	{
		if (this.Constructible is IImageFeatureProvider)
		{
			return (this.Constructible as IImageFeatureProvider).TryGetTextureFromIcon(size, out texture);
		}

		// Fallback used when element 0 supplies no icon of its own. A context that is a GUI entity
		// provides its GUI element; otherwise the element is looked up by element 0's name.
		IGuiService service = Services.GetService<IGuiService>();
		GuiElement guiElement;
		IGuiEntity element = this.context as IGuiEntity;
		if (element != null)
		{
			guiElement = element.Gui;
		}
		else
		{
			service.GuiPanelHelper.TryGetGuiElement(constructibleElements[0].Name, out guiElement);
		}

		// A failed lookup leaves guiElement null, so this reports false with a null texture.
		if (guiElement != null && service.GuiPanelHelper.TryGetTextureFromIcon(guiElement, size, out texture))
		{
			return true;
		}

		texture = null;
		return false;
	}
    
    public List<ConstructibleTooltipData> ToList()
	{
		// Each per-item tooltip shares this empire and context; the technology definition is not
		// passed on.
		return constructibleElements.ConvertAll<ConstructibleTooltipData>(constructibleElement => new ConstructibleTooltipData(this.Empire, this.Context, constructibleElement));
    }

	public override string ToString()
	{
		if (this.Constructible != null)
		{
			return "TooltipData: " + (string)this.Constructible.Name;
		}

		return base.ToString();
	}

	public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
	{
		if (this.Constructible is IUnitAbilityController)
		{
			return (this.Constructible as IUnitAbilityController).CheckUnitAbility(unitAbilityName, level);
		}

		return false;
	}
    
	/// <summary>
	/// Returns null rather than an empty array when element 0 is not an ability controller, unlike
	/// CheckUnitAbility, which returns false.
	/// </summary>
	public UnitAbilityReference[] GetAbilities()
	{
		if (this.Constructible is IUnitAbilityController)
		{
			return (this.Constructible as IUnitAbilityController).GetAbilities();
		}

		return null;
	}
}
