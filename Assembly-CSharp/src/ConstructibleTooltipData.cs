/*
 * Gathers, behind one object, what a tooltip asks about a buildable element: its title, icon,
 * category, descriptors, equipment, attributes and unit abilities. Most queries go to the element
 * when it implements the matching interface. Title and icon instead fall back to the context's GUI
 * entry, then to the interface catalogue looked up by the element's name. Ability queries ask the
 * context first and the element second. Constructors only store references and nothing is cached,
 * so every query reads the current state of the element and context.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using System.Collections.Generic;
using UnityEngine;

public class ConstructibleTooltipData: IUnitAbilityController, IAttributeFeatureProvider, IBattleActionProvider, ICategoryProvider, ICostFeatureProvider, IDescriptorEffectProvider, IEquipmentProvider, IImageFeatureProvider, ISimulationContextProvider, ITitleFeatureProvider
{
    public ConstructibleTooltipData(Empire empire, SimulationObjectWrapper context, ConstructibleElement constructibleElement) : this()
    {
        this.empire = empire;
        this.context = context;
        this.constructibleElement = constructibleElement;
    }

    /// <summary>
    /// Only the construction's element is kept, not the construction, so the construction must be
    /// non-null here.
    /// </summary>
    public ConstructibleTooltipData(Empire empire, SimulationObjectWrapper context, Construction construction) : this()
    {
        this.empire = empire;
        this.context = context;
        this.constructibleElement = construction.ConstructibleElement;
    }

    /// <summary>
    /// Leaves every field null; the category, descriptor and ability members then return empty or
    /// null results rather than throwing.
    /// </summary>
    public ConstructibleTooltipData()
    {
    }

    ~ConstructibleTooltipData()
    {
    }

    public XmlNamedReference BattleActionName
    {
        get
        {
            if (this.constructibleElement is IBattleActionProvider)
            {
                return (this.constructibleElement as IBattleActionProvider).BattleActionName;
            }
            return null;
        }
    }

    public StaticString Category
    {
        get
        {
            if (this.constructibleElement == null)
            {
                return StaticString.Empty;
            }
            return this.constructibleElement.Category;
        }
    }

    public ConstructibleElement Constructible
    {
        get
        {
            return this.constructibleElement;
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
            if (this.constructibleElement == null)
            {
                return StaticString.Empty;
            }
            return this.constructibleElement.DefaultClass;
        }
    }

    public Empire Empire
    {
        get
        {
            return this.empire;
        }
    }

    public SimulationObject SimulationContext
    {
        get
        {
            return (SimulationObject)this.context;
        }
    }

    public StaticString SubCategory
    {
        get
        {
            if (this.constructibleElement == null)
            {
                return StaticString.Empty;
            }
            return this.constructibleElement.SubCategory;
        }
    }

    /// <summary>
    /// Falls back in this order: the element's own title, the context's GUI entry, the catalogue
    /// entry under the element's name, and finally the raw name. For example, an element without a
    /// title provider, in a context that is not a GUI entity and with no catalogue entry, shows its
    /// internal name.
    /// </summary>
    public string Title
    {
        get
        {
            if (this.constructibleElement is ITitleFeatureProvider)
            {
                return (this.constructibleElement as ITitleFeatureProvider).Title;
            }
            // A context that is a GUI entity but has no GUI entry falls through to the catalogue
            // lookup instead of stopping here.
            IGuiEntity guiEntity = this.context as IGuiEntity;
            if (guiEntity != null && guiEntity.Gui != null)
            {
                return guiEntity.Gui.Title;
            }
            IGuiService service = Services.GetService<IGuiService>();
            GuiElement guiElement;
            if (service.GuiPanelHelper.TryGetGuiElement(this.constructibleElement.Name, out guiElement))
            {
                return guiElement.Title;
            }
            return this.constructibleElement.Name;
        }
    }

    public UnitEquipmentSet UnitEquipmentSet
    {
        get
        {
            if (this.constructibleElement is IEquipmentProvider)
            {
                return (this.constructibleElement as IEquipmentProvider).UnitEquipmentSet;
            }
            // A new empty set is built on each call, so callers always get a non-null set.
            return new UnitEquipmentSet();
        }
    }

    /// <summary>
    /// The context wins whenever it implements the controller, even if it answers false; the
    /// element is then never asked.
    /// </summary>
    public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
    {
        if (this.context is IUnitAbilityController)
        {
            return (this.context as IUnitAbilityController).CheckUnitAbility(unitAbilityName, level);
        }
        if (this.Constructible is IUnitAbilityController)
        {
            return (this.Constructible as IUnitAbilityController).CheckUnitAbility(unitAbilityName, level);
        }
        // Neither source can report abilities, so every ability counts as absent.
        return false;
    }

    public UnitAbilityReference[] GetAbilities()
    {
        if (this.context is IUnitAbilityController)
        {
            return (this.context as IUnitAbilityController).GetAbilities();
        }
        if (this.Constructible is IUnitAbilityController)
        {
            return (this.Constructible as IUnitAbilityController).GetAbilities();
        }
        // An empty array rather than null, so callers can iterate without a check.
        return new UnitAbilityReference[]{};
    }

    public float GetAttributeValue(StaticString attributeName)
    {
        if (this.constructibleElement is IAttributeFeatureProvider)
        {
            return (this.constructibleElement as IAttributeFeatureProvider).GetAttributeValue(attributeName);
        }
        // Elements without attributes report zero for every name, so zero cannot be told apart
        // from a missing attribute.
        return 0f;
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        if (this.constructibleElement == null)
        {
            // Unlike the other fallbacks this returns null, so callers must check before
            // enumerating.
            return null;
        }
        return this.constructibleElement.Descriptors;
    }

    public bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
    {
        if (this.constructibleElement is IImageFeatureProvider)
        {
            return (this.constructibleElement as IImageFeatureProvider).TryGetTextureFromIcon(size, out texture);
        }
        IGuiService service = Services.GetService<IGuiService>();
        GuiElement guiElement;
        // Unlike Title, a context that is a GUI entity is used even when its GUI entry is null;
        // the catalogue is then skipped and the method returns false.
        IGuiEntity guiEntity = this.context as IGuiEntity;
        if (guiEntity != null)
        {
            guiElement = guiEntity.Gui;
        }
        else
        {
            service.GuiPanelHelper.TryGetGuiElement(this.constructibleElement.Name, out guiElement);
        }
        if (guiElement != null && service.GuiPanelHelper.TryGetTextureFromIcon(guiElement, size, out texture))
        {
            return true;
        }
        // The out parameter must be assigned on every path, including when the catalogue held an
        // entry without a matching icon.
        texture = null;
        return false;
    }

    public override string ToString()
    {
        if (Constructible != null)
        {
            return "TooltipData: " + this.Constructible.Name;
        }
        return base.ToString();
    }

    private ConstructibleElement constructibleElement;

    private SimulationObjectWrapper context;

    private Empire empire;
}
