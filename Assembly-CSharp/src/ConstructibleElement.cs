/*
 * Defines the data for anything that can be constructed, loaded from XML, and resolves its
 * inheritance from other constructible elements in the shared database. Each list-valued property
 * (costs, prerequisites, descriptor references, cost reduction references) is built lazily on
 * first read by GetInheritPropertyValues. That method appends the element's own XML entries, then
 * the resolved values of each parent found, and caches the result in a private field. Costs are
 * then merged through AddCosts so that matching costs add up. A parent missing from the database
 * at first read is skipped, and the cached result keeps that omission.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using Cyrotor.Unity.Localization;

public abstract class ConstructibleElement : DatatableElement, IDatatableElementWithCategory, ICategoryProvider, IDescriptorEffectProvider
{
    public static readonly StaticString TagFree = new StaticString("Free");

    public static readonly StaticString TagNoBuyout = new StaticString("NoBuyout");

    public static readonly StaticString TagNoNotification = new StaticString("NoNotification");

    /// <summary>
    /// These fields are lazily built caches: null means not built yet. Once set, even to an empty
    /// array, the getters return them unchanged.
    /// </summary>
    private IConstructionCost[] costs;

    private CostReduction[] costReductions;

    private CostReductionReference[] costReductionReferences;

    private SimulationDescriptor[] descriptors;

    private SimulationDescriptor[] constructionQueueDescriptors;

    private Prerequisite[] prerequisites;

    private SimulationDescriptorReference[] simulationDescriptorReferences;

    private SimulationDescriptorReference[] constructionQueueSimulationDescriptorReferences;

    /// <summary>
    /// Holds the XML value or, after the first read of SubCategory, the first non-empty value found
    /// among the parents.
    /// </summary>
    private StaticString subCategory;

    private Tags tags;

    public ConstructibleElement()
    {
        // Set before the serializer fills the object, so an element whose XML has no
        // ExperienceReward attribute keeps -1 rather than 0.
        ExperienceReward = -1f;
    }

    /// <summary>
    /// Goes through the Descriptors property, so calling it triggers the same lazy resolution.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }

    #region Constructible element implementation

    [XmlElement(Type = typeof(AIInfo), ElementName = "AIInfo")]
    public AIInfo AIInfo { get; protected set; }

    [XmlElement()]
    public virtual float BuyoutCostModifier { get; set; }

    [XmlIgnore()]
    public virtual StaticString Category { get; protected set; }
    
    /// <summary>
    /// Names of parent elements in the ConstructibleElement database. Their order sets the order in
    /// which inherited values are appended and, for SubCategory, which parent wins.
    /// </summary>
    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "ConstructibleElementReferenceToInheritFrom")]
    public XmlNamedReference[] ConstructibleElementReferencesToInheritFrom { get; protected set; }
    
    [XmlIgnore()]
    public virtual IConstructionCost[] Costs
    {
        get
        {
            // Built once from the element's own XML costs plus each parent's already merged Costs,
            // then folded by AddCosts. Example: an own Cost of 10 and a parent Cost of 5 on the
            // same resource with the same instant flags become one cost of 15.
            if (this.costs == null)
            {
                List<IConstructionCost> finalCosts = new List<IConstructionCost>();
                // GetInheritPropertyValues also writes the raw gathered array into this.costs
                // through the ref argument; the statements below replace it with the merged array.
                this.costs = GetInheritPropertyValues(ref this.costs, "XmlSerializableCosts", "Costs");
                ConstructibleElement.AddCosts(this.costs, ref finalCosts);
                this.costs = finalCosts.ToArray();
            }
            return this.costs;
        }
    }

    [XmlIgnore()]
    public CostReduction[] CostReductions
    {
        get
        {
            if (this.costReductions == null)
            {
                IDatabase<CostReduction> database = Databases.GetDatabase<CostReduction>(false);
                CostReductionReference[] finalCostReductionReferences = this.CostReductionReferences;
                CostReduction item;
                List<CostReduction> costReductionList = new List<CostReduction>();
                // The reduction stored under the category name, if any, comes first, followed by
                // each referenced reduction in order. Names not found are skipped silently, and
                // the built array is cached even if empty.
                if (!StaticString.IsNullOrEmpty(this.Category) && database.TryGetValue(this.Category, out item))
                {
                    costReductionList.Add(item);
                }
                if (finalCostReductionReferences != null && finalCostReductionReferences.Length != 0)
                {
                    for (int index = 0; index < finalCostReductionReferences.Length; index++)
                    {
                        if (database.TryGetValue(finalCostReductionReferences[index].CostReductionName, out item))
                        {
                            costReductionList.Add(item);
                        }
                    }
                }

                this.costReductions = costReductionList.ToArray();
            }
            return this.costReductions;
        }
    }

    [XmlIgnore]
    public virtual CostReductionReference[] CostReductionReferences
    {
        get
        {
            // Own references come first, then each parent's resolved CostReductionReferences, so
            // references chain through every level of inheritance.
            return GetInheritPropertyValues(ref this.costReductionReferences, "XmlSerializableCostReductionReferences", "CostReductionReferences");
        }
    }

    [XmlIgnore()]
    public StaticString DefaultClass { get; protected set; }

    [XmlIgnore()]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // The cache field is passed by ref so the helper can store the descriptors it resolves
            // from the inherited references.
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
        }
    }

    [XmlIgnore()]
    public virtual SimulationDescriptor[] ConstructionQueueDescriptors
    {
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.ConstructionQueueSimulationDescriptorReferences, ref this.constructionQueueDescriptors);
        }
    }

    [XmlAttribute()]
    public float ExperienceReward { get; set; }

    [XmlIgnore()]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            // Inherited prerequisites are appended, not replaced or deduplicated: an element whose
            // two parents share a prerequisite carries it twice.
            return GetInheritPropertyValues(ref this.prerequisites, "XmlSerializablePrerequisites", "Prerequisites");
        }
    }

    [XmlIgnore()]
    public SimulationDescriptorReference[] SimulationDescriptorReferences
    {
        get
        {
            return GetInheritPropertyValues(ref this.simulationDescriptorReferences, "XmlSerializableSimulationDescriptorReferences", "SimulationDescriptorReferences");
        }
    }

    [XmlIgnore()]
    public SimulationDescriptorReference[] ConstructionQueueSimulationDescriptorReferences
    {
        get
        {
            return GetInheritPropertyValues(ref this.constructionQueueSimulationDescriptorReferences, "XmlSerializableConstructionQueueSimulationDescriptorReferences", "ConstructionQueueSimulationDescriptorReferences");
        }
    }

    [XmlIgnore()]
    public virtual StaticString SubCategory
    {
        get
        {
            // Only a direct parent's stored subCategory field is checked, not its SubCategory
            // property. A value two levels up is found only if that parent has already resolved
            // and stored it. The first parent in order with a non-empty value wins.
            if (StaticString.IsNullOrEmpty(this.subCategory) && (this.ConstructibleElementReferencesToInheritFrom != null))
            {
                IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
                ConstructibleElement element;
                for (int index = 0; index < this.ConstructibleElementReferencesToInheritFrom.Length; index++)
                {
                    if (database.TryGetValue(this.ConstructibleElementReferencesToInheritFrom[index].Name, out element) && !StaticString.IsNullOrEmpty(element.subCategory))
                    {
                        this.subCategory = element.subCategory;
                        break;
                    }
                }
            }
            return this.subCategory;
        }
        protected set
        {
            this.subCategory = value;
        }
    }

    [XmlElement()]
    public Tags Tags
    {
        get
        {
            // Created on first read, so the getter never returns null, even when the XML has no
            // Tags element or null was assigned.
            if (this.tags == null)
            {
                this.tags = new Tags();
            }
            return this.tags;
        }
        set
        {
            this.tags = value;
        }
    }

    [XmlIgnore()]
    public StaticString TooltipClass { get; protected set; }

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

    [XmlElement(Type = typeof(CostReductionReference), ElementName = "CostReductionReference")]
    public CostReductionReference[] XmlSerializableCostReductionReferences { get; protected set; }

    /// <summary>
    /// The element name chooses the cost type. All three kinds are collected into one array in
    /// document order.
    /// </summary>
    [XmlElement(Type = typeof(PopulationConstructionCost), ElementName = "PopulationCost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    public IConstructionCost[] XmlSerializableCosts { get; protected set; }

    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; protected set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "ConstructionQueueSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableConstructionQueueSimulationDescriptorReferences { get; protected set; }

    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategory
    {
        get
        {
            // Reading this resolves SubCategory, so writing the element back out stores an
            // inherited subcategory as the element's own.
            return this.SubCategory;
        }
        set
        {
            this.SubCategory = value;
        }
    }

    public override string ToString()
    {
        // Returns the element's Name converted to a string.
        return this.Name;
    }
    
    /// <summary>
    /// Resolves one inheritable array. It returns the cached array if present. Otherwise it reads
    /// the element's own XML array by reflection, reads the parent-level property from each parent
    /// found in the database, appends those values, caches the result through the ref argument and
    /// returns it. Both names are looked up as public properties on ConstructibleElement. If the
    /// own property is not found, the method returns null and caches nothing.
    /// </summary>
    private T[] GetInheritPropertyValues<T>(ref T[] array, string propertyName, string parentPropertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            throw new ArgumentNullException(propertyName);
        }
        if (string.IsNullOrEmpty(parentPropertyName))
        {
            throw new ArgumentNullException(parentPropertyName);
        }
        if (array != null)
        {
            return array;
        }
        List<T> finalArray = new List<T>();
        System.Reflection.PropertyInfo property = typeof(ConstructibleElement).GetProperty(propertyName);
        if (property == null)
        {
            return null;
        }
        // A null own array counts as empty.
        T[] t1 = property.GetValue(this, null) as T[];
        if (t1 != null)
        {
            finalArray.AddRange(t1);
        }
        // The parent-level property is the resolved one, so each parent applies its own
        // inheritance first and values flow down through every level.
        property = typeof(ConstructibleElement).GetProperty(parentPropertyName);
        if (property != null && this.ConstructibleElementReferencesToInheritFrom != null)
        {
            IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
            for (int index = 0; index < this.ConstructibleElementReferencesToInheritFrom.Length; index++)
            {
                XmlNamedReference reference = this.ConstructibleElementReferencesToInheritFrom[index];
                ConstructibleElement constructibleElement;
                // Parent names not in the database are skipped without error.
                if (database.TryGetValue(reference, out constructibleElement))
                {
                    t1 = (property.GetValue(constructibleElement, null) as T[]);
                    if (t1 != null)
                    {
                        finalArray.AddRange(t1);
                    }
                }
            }
        }
        array = finalArray.ToArray();
        return array;
    }

    /// <summary>
    /// A null array adds nothing; a null entry makes AddCost throw.
    /// </summary>
    protected static void AddCosts(IConstructionCost[] constructionCosts, ref List<IConstructionCost> finalCosts)
    {
        if (constructionCosts == null)
        {
            return;
        }

        for (int index = 0; index < constructionCosts.Length; index++)
        {
            IConstructionCost cost = constructionCosts[index];
            AddCost(cost, ref finalCosts);
        }
    }

    /// <summary>
    /// Folds one cost into the list. Custom costs are always added as separate clones. Other costs
    /// merge into an existing entry with the same runtime type, resource and both instant flags:
    /// plain costs sum Value and population costs sum PopulationValue. A first occurrence is added
    /// as a clone, and later matches are summed into that list entry.
    /// </summary>
    private static void AddCost(IConstructionCost cost, ref List<IConstructionCost> finalCosts)
    {
        if (cost == null)
        {
            throw new ArgumentNullException("cost");
        }
        
        if (cost is CustomConstructionCost)
        {
            finalCosts.Add(cost.Clone());
            return;
        }

        // Matching on GetType() keeps a plain cost and a population cost on the same resource
        // apart. Likewise, an instant and a non-instant cost on one resource stay two entries.
        IConstructionCost matching = finalCosts.Find(match => match.GetType() == cost.GetType() && match.ResourceName == cost.ResourceName && match.Instant == cost.Instant && match.InstantOnCompletion == cost.InstantOnCompletion);

        if (matching != null)
        {
            ConstructionCost constructionCost = cost as ConstructionCost;
            PopulationConstructionCost populationCost = cost as PopulationConstructionCost;

            if (constructionCost != null)
            {
                ConstructionCost matchingConstructionCost = matching as ConstructionCost;
                matchingConstructionCost.Value += constructionCost.Value;
            }
            else if (populationCost != null)
            {
                PopulationConstructionCost matchingPopulationCost = matching as PopulationConstructionCost;
                matchingPopulationCost.PopulationValue += populationCost.PopulationValue;
            }
            else
                finalCosts.Add(cost.Clone());
        }
        else
            finalCosts.Add(cost.Clone());
    }

    #endregion

}
