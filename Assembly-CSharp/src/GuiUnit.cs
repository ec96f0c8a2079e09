/*
 * Presents one military unit to the interface, backed either by a live Unit or by a saved
 * UnitSnapShot paired with the snapshot of its origin unit. Nearly every value goes through
 * GetPropertyValue, the design lookup or the rank lookup. Each of these prefers the live unit,
 * then falls back to the snapshot, and finally to zero, null or an empty result. Gui elements for
 * the unit body, the class and the three health levels are fetched through the panel helper
 * obtained at construction, then cached in fields. TryGetUnit maps the GUID back to a live entity
 * when one still exists.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiUnit : IUnitAbilityController, IUnitRankController, IAttributeFeatureProvider, IBattleActionProvider, ICategoryProvider, IDescriptorEffectProvider, IImageFeatureProvider, IPropertyEffectFeatureProvider, ITitleFeatureProvider
{
    public const float HealthFineThreshold = 0.75f;
    public const float HealthWoundedThreshold = 0.25f;
    public const string HealthFineName = "HealthFine";
    public const string HealthWoundedName = "HealthWounded";
    public const string HealthCriticalName = "HealthCritical";

    /// <summary>
    /// Lazily filled caches; each health level has its own field, so switching between levels never
    /// discards an element already found.
    /// </summary>
    protected GuiElement unitBodyGuiElement;
    protected GuiElement classGuiElement;
    protected ExtendedGuiElement healthFineGuiElement;
    protected ExtendedGuiElement healthWoundedGuiElement;
    protected ExtendedGuiElement healthCriticalGuiElement;

    protected IGuiPanelHelper guiPanelHelper;

    /// <summary>
    /// Live-unit mode: both snapshot properties are cleared, so every dispatcher below takes its
    /// Unit branch.
    /// </summary>
    public GuiUnit(Unit unit)
    {
        this.guiPanelHelper = ((IGuiService)Services.GetService<IGuiService>()).GuiPanelHelper;
        this.Unit = unit;
        this.UnitSnapshot = null;
        this.OriginUnitSnapshot = null;
    }

    /// <summary>
    /// Snapshot mode: Unit is cleared, so the dispatchers read from unitSnapshot;
    /// originUnitSnapshot is only stored and exposed.
    /// </summary>
    public GuiUnit(UnitSnapShot unitSnapshot, UnitSnapShot originUnitSnapshot)
    {
        this.guiPanelHelper = ((IGuiService)Services.GetService<IGuiService>()).GuiPanelHelper;
        this.Unit = null;
        this.UnitSnapshot = unitSnapshot;
        this.OriginUnitSnapshot = originUnitSnapshot;
    }

    /// <summary>
    /// The underlying Unit object, if available.
    /// </summary>
    public Unit Unit { get; private set; }

    /// <summary>
    /// The underlying UnitSnapshot object, if available.
    /// </summary>
    public UnitSnapShot UnitSnapshot { get; private set; }

    /// <summary>
    /// UnitSnapshot of the original unit.
    /// </summary>
    public UnitSnapShot OriginUnitSnapshot { get; private set; }

    /// <summary>
    /// GUID of the unit, whether it's a real Unit or a snapshot.
    /// </summary>
    public GameEntityGUID GUID
    {
        // Falls back to GameEntityGUID.Zero when neither source is set, so callers always get a
        // value rather than null.
        get
        {
            if (this.Unit != null)
            {
                return this.Unit.GUID;
            }
            if (this.UnitSnapshot != null)
            {
                return this.UnitSnapshot.UnitGUID;
            }
            return GameEntityGUID.Zero;
        }
    }

    /// <summary>
    /// Owner empire from the underlying Unit or UnitSnapshot.
    /// </summary>
    public Empire Empire
    {
        get
        {
            // A live unit answers through its garrison; if that garrison is null the result is
            // null, and the snapshot branch is never consulted.
            if (this.Unit != null)
            {
                if (this.Unit.Garrison != null)
                {
                    return this.Unit.Garrison.Empire;
                }
            }
            else
            {
                // A snapshot keeps only an index, which must lie in [0, Empires.Length) of the
                // current game to resolve; a negative index or one past the end yields null.
                if (this.UnitSnapshot != null && this.UnitSnapshot.EmpireIndex >= 0)
                {
                    IGameService service = Services.GetService<IGameService>();
                    Game game = service.Game as Game;
                    if (this.UnitSnapshot.EmpireIndex < game.Empires.Length)
                        return game.Empires[this.UnitSnapshot.EmpireIndex];
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Unit design from the underlying Unit or UnitSnapshot.
    /// </summary>
    public UnitDesign UnitDesign
    {
        get
        {
            if (this.Unit != null)
            {
                return this.Unit.UnitDesign;
            }

            if (this.UnitSnapshot != null)
            {
                UnitDesign design;
                // A snapshot stores only the design model name and revision, so the concrete
                // design is resolved through the owning empire's DepartmentOfDefense database.
                IUnitDesignDatabase db = this.Empire.GetAgency<DepartmentOfDefense>();
                if (db != null && db.TryGetValue(this.UnitSnapshot.UnitDesignModel, this.UnitSnapshot.UnitDesignModelRevision, out design, true))
                {
                    return design;
                }
            }

            return null;
        }
    }

    // Properties - IBattleActionProvider
    public Cyrotor.Unity.Xml.XmlNamedReference BattleActionName
    {
        get
        {
            if (this.Unit != null)
            {
                // A live unit may report its own action; otherwise the design's default is used,
                // which also covers snapshots.
                return ((IBattleActionProvider)this.Unit).BattleActionName;
            }
            return ((IBattleActionProvider)this.UnitDesign).BattleActionName;
        }
    }

    // Properties - IAttributeFeatureProvider, ICategoryProvider
    public virtual Cyrotor.StaticString Category
    {
        get
        {
            return (Cyrotor.StaticString)global::Unit.ReadOnlyCategory;
        }
    }

    public Cyrotor.StaticString SubCategory
    {
        get
        {
            return this.UnitDesign.SubCategory;
        }
    }

    public string ClassTitle
    {
        get
        {
            if (this.ClassGuiElement != null)
            {
                return this.ClassGuiElement.Title;
            }
            return string.Empty;
        }
    }

    public string ClassDescription
    {
        get
        {
            if (this.ClassGuiElement != null)
            {
                return this.ClassGuiElement.Description;
            }
            return string.Empty;
        }
    }

    public float Health
    {
        get
        {
            // Rounds up and then clamps at zero, so 12.1 shows as 13 and -2.3 becomes -2 and then
            // 0; fractional damage never shows as a lower whole number.
            float health = Mathf.Ceil(this.GetPropertyValue(SimulationProperties.Health));
            return Mathf.Max(health, 0f);
        }
    }

    public float MaximumHealth
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.MaximumHealth);
        }
    }

    public float HealthRatio
    {
        get
        {
            // Divides the rounded-up Health by the raw maximum, for example 30 / 40 = 0.75; a zero
            // maximum gives 0 instead of a division by zero.
            if (this.MaximumHealth != 0f)
            {
                return this.Health / this.MaximumHealth;
            }
            return 0f;
        }
    }

    public virtual string HealthTitle
    {
        get
        {
            // The title, description and colour all come from whichever health-level element the
            // current HealthRatio selects.
            ExtendedGuiElement guiElement = this.GetHealthLevelGuiElement();
            if (guiElement != null)
            {
                return guiElement.Title;
            }
            return string.Empty;
        }
    }

    public virtual string HealthDescription
    {
        get
        {
            ExtendedGuiElement guiElement = this.GetHealthLevelGuiElement();
            if (guiElement != null)
            {
                return guiElement.Description;
            }
            return string.Empty;
        }
    }

    public Color HealthColor
    {
        get
        {
            ExtendedGuiElement guiElement = this.GetHealthLevelGuiElement();
            if (guiElement != null)
            {
                return (Color)guiElement.Color;
            }
            // White is the neutral colour used when no health-level element could be found.
            return Color.white;
        }
    }

    public int Level
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Level));
        }
    }

    public int LevelDisplayed
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.LevelDisplayed));
        }
    }

    public float AccumulatedExperience
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.UnitAccumulatedExperience);
        }
    }

    public float CurrentExperience
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.UnitExperience);
        }
    }

    public float NextLevelExperience
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.UnitNextLevelExperience);
        }
    }

    public virtual string FormattedUpkeep
    {
        get
        {
            float upkeep = this.GetPropertyValue(SimulationProperties.MilitaryUpkeep);
            GuiElement symbol;
            // With an extended element the text reads as the localized upkeep title, the formatted
            // amount and the symbol; otherwise only the number is returned.
            if (this.guiPanelHelper.TryGetGuiElement(SimulationProperties.MilitaryUpkeep, out symbol))
            {
                ExtendedGuiElement extendedGuiElement = symbol as ExtendedGuiElement;
                if (extendedGuiElement != null)
                {
                    return string.Format("{0} {1} {2}", AgeLocalizer.Instance.LocalizeString("%UpkeepTitle"), GuiFormater.FormatGui(upkeep), extendedGuiElement.SymbolString);
                }
            }
            return GuiFormater.FormatGui(upkeep);
        }
    }

    // Properties - ITitleFeatureProvider
    public string Title
    {
        get
        {
            return this.UnitDesign.Title;
        }
    }

    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            return this.UnitDesign.DefaultClass;
        }
    }

    // Properties - IUnitRankController
    public UnitRank CurrentUnitRank
    {
        get
        {
            if (this.Unit != null)
            {
                return this.Unit.CurrentUnitRank;
            }
            if (this.UnitSnapshot != null)
            {
                // Snapshots keep the rank only by name, so it is resolved through the shared
                // UnitRank database.
                IDatabase<UnitRank> database = Databases.GetDatabase<UnitRank>(false);
                UnitRank result;
                database.TryGetValue(this.UnitSnapshot.RankName, out result);
                return result;
            }
            return null;
        }
    }

    protected virtual string InternalName
    {
        get
        {
            // Prefix for the health element names, such as "UnitHealthFine"; subclasses override
            // it to use their own set of elements.
            return "Unit";
        }
    }

    protected GuiElement UnitBodyGuiElement
    {
        get
        {
            // The lookup runs only while the cached field is null, so a failed lookup is repeated
            // on every access until one succeeds.
            if (this.unitBodyGuiElement == null && !this.guiPanelHelper.TryGetGuiElement((Cyrotor.StaticString)this.UnitDesign.UnitBodyDefinitionReference, out this.unitBodyGuiElement))
            {
            }
            return this.unitBodyGuiElement;
        }
    }

    protected virtual GuiElement ClassGuiElement
    {
        get
        {
            // The class element is keyed by the design's SubCategory; it is cached the same way as
            // the body element.
            if (this.classGuiElement == null && !this.guiPanelHelper.TryGetGuiElement(this.UnitDesign.SubCategory, out this.classGuiElement))
            {
            }
            return this.classGuiElement;
        }
    }

    // Interfaces - IAttributeFeatureProvider
    public float GetAttributeValue(Cyrotor.StaticString attributeName)
    {
        return this.GetPropertyValue(attributeName);
    }

    // Interfaces - IUnitAbilityController
    public bool CheckUnitAbility(Cyrotor.StaticString unitAbilityName, int level = -1)
    {
        if (this.Unit != null)
        {
            // Snapshots keep no live ability state, so they always report false here.
            return ((IUnitAbilityController)this.Unit).CheckUnitAbility(unitAbilityName, level);
        }
        return false;
    }

    public UnitAbilityReference[] GetAbilities()
    {
        if (this.Unit != null)
        {
            return ((IUnitAbilityController)this.Unit).GetAbilities();
        }
        if (this.UnitSnapshot != null)
        {
            return this.UnitSnapshot.ValidUnitAbilitiesReferences;
        }
        // Returns an empty array rather than null when neither source is set, so callers can
        // iterate the result directly.
        return new UnitAbilityReference[0];
    }

    // Interfaces - IImageFeatureProvider
    public virtual bool TryGetTextureFromIcon(Cyrotor.StaticString size, out Texture2D texture)
    {
        return this.guiPanelHelper.TryGetTextureFromIcon(this.UnitBodyGuiElement, size, out texture);
    }

    public Texture2D GetPortraitTexture(Cyrotor.StaticString size)
    {
        Texture2D texture;
        // The success flag is ignored; the caller receives whatever texture the helper left in the
        // out parameter.
        this.TryGetTextureFromIcon(size, out texture);
        return texture;
    }

    // Interfaces - IPropertyEffectFeatureProvider
    public SimulationObject GetSimulationObject()
    {
        if (this.Unit != null)
        {
            // Snapshots have no simulation object, so property effects are only available for live
            // units.
            return this.Unit.SimulationObject;
        }
        return null;
    }

    // Interfaces - IDescriptorEffectProvider
    public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.UnitDesign.Descriptors;
    }

    protected ExtendedGuiElement GetHealthLevelGuiElement()
    {
        // HealthRatio must be strictly above 0.75 for the fine level and strictly above 0.25 for
        // the wounded level. For example, 30/40 = 0.75 is wounded, 10/40 = 0.25 is critical, and a
        // zero maximum is critical.
        if (this.HealthRatio > 0.75f)
        {
            if (this.healthFineGuiElement == null)
            {
                GuiElement guiElement;
                if (!this.guiPanelHelper.TryGetGuiElement(this.InternalName + "HealthFine", out guiElement))
                {
                }
                this.healthFineGuiElement = (guiElement as ExtendedGuiElement);
            }
            return this.healthFineGuiElement;
        }
        if (this.HealthRatio > 0.25f)
        {
            if (this.healthWoundedGuiElement == null)
            {
                GuiElement guiElement2;
                if (!this.guiPanelHelper.TryGetGuiElement(this.InternalName + "HealthWounded", out guiElement2))
                {
                }
                this.healthWoundedGuiElement = (guiElement2 as ExtendedGuiElement);
            }
            return this.healthWoundedGuiElement;
        }
        if (this.healthCriticalGuiElement == null)
        {
            GuiElement guiElement3;
            if (!this.guiPanelHelper.TryGetGuiElement(this.InternalName + "HealthCritical", out guiElement3))
            {
            }
            this.healthCriticalGuiElement = (guiElement3 as ExtendedGuiElement);
        }
        return this.healthCriticalGuiElement;
    }

    /// <summary>
    /// Central property dispatch used by health, level, experience, upkeep and attributes: live
    /// unit first, then snapshot, otherwise 0.
    /// </summary>
    protected float GetPropertyValue(Cyrotor.StaticString propertyName)
    {
        if (this.Unit != null)
        {
            return this.Unit.GetPropertyValue(propertyName);
        }
        if (this.UnitSnapshot != null)
        {
            return this.UnitSnapshot.GetPropertyValue(propertyName);
        }
        return 0f;
    }

    /// <summary>
    /// Looks up the Unit with this GUID, or returns null if none available.
    /// </summary>
    public Unit TryGetUnit()
    {
        // Looks up the current live entity by GUID, which lets a snapshot-backed wrapper reach its
        // unit when that unit still exists; an entity that isn't a Unit gives null.
        var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        var repositoryService = ((Cyrotor.Unity.Framework.IServiceProvider)gameService.Game.Services).GetService<IGameEntityRepositoryService>();

        IGameEntity gameEntity;
        if (repositoryService.TryGetValue(this.GUID, out gameEntity))
        {
            return gameEntity as Unit;
        }

        return null;
    }
}
