/*
 * Wraps a constructible element as a simulation object that has its own GUID, world position and a
 * resource stock array with one entry per cost of the element. Instantiate builds a construction
 * and attaches the "ClassConstruction" descriptor when the descriptor database has one. The two
 * TryResolve overloads supply a mapping name and interpreter variables, but only for elements
 * whose type carries WorldPlacementCursorAttribute. WriteXml and ReadXml must stay in step: GUID
 * and affinity attributes, base data, element name, position, then a Resources element with a
 * Count attribute and one empty Stock child per entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class Construction : SimulationObjectWrapper, IXmlSerializable, IGameEntity, ICategoryProvider, IDescriptorEffectProvider, IPropertyEffectFeatureProvider, IWorldEntityMappingOverride
{
	/// <summary>
	/// Static cache shared by every instance, filled the first time TryResolve handles a
	/// point-of-interest improvement.
	/// </summary>
	private static IDatabase<PointOfInterestTemplate> pointOfInterestTemplateDatabase;

	protected bool isInProgress;

	public static readonly string ReadOnlyCategory = "Construction";

	StaticString ICategoryProvider.Category
	{
		get
		{
			return this.ConstructibleElement.Category;
		}
	}

	StaticString ICategoryProvider.SubCategory
	{
		get
		{
			return this.ConstructibleElement.SubCategory;
		}
	}

	StaticString IDescriptorEffectProvider.DefaultClass
	{
		get
		{
			return this.ConstructibleElement.DefaultClass;
		}
	}

	public StaticString AffinityMappingName
	{
		get;
		private set;
	}

	public ConstructibleElement ConstructibleElement
	{
		get;
		set;
	}

	public StaticString ConstructibleElementName
	{
		get;
		private set;
	}

	public ConstructionResourceStock[] CurrentConstructionStock
	{
		get;
		private set;
	}

	public GameEntityGUID GUID
	{
		get;
		private set;
	}

	/// <summary>
	/// The setter copies the old value into WasInProgress before storing the new one, so
	/// WasInProgress always holds the state before the last assignment, even when the same value is
	/// assigned twice.
	/// </summary>
	public bool IsInProgress
	{
		get
		{
			return this.isInProgress;
		}
		set
		{
            this.WasInProgress = this.isInProgress;
            this.isInProgress = value;
		}
	}

	public bool WasInProgress
	{
		get;
		private set;
	}

	public WorldPosition WorldPosition
	{
		get;
		set;
	}

	public Construction()
	{
	}

	/// <summary>
	/// The simulation object's name is "Construction#" followed by the GUID text.
	/// </summary>
	public Construction(ConstructibleElement constructibleElement, GameEntityGUID guid, StaticString affinityMappingName) : base(new StaticString("Construction#" + guid))
	{
		this.IsInProgress = false;
        this.WasInProgress = false;
        this.GUID = guid;
        this.AffinityMappingName = affinityMappingName;
        this.ConstructibleElement = constructibleElement;
        this.ConstructibleElementName = constructibleElement.Name;
        // Null costs give an empty stock array rather than null, so loops over the stock run zero
        // times.
        if (constructibleElement.Costs == null)
        {
            this.CurrentConstructionStock = new ConstructionResourceStock[0];
        }
        else
        {
            this.CurrentConstructionStock = new ConstructionResourceStock[constructibleElement.Costs.Length];
            for (int i = 0; i < constructibleElement.Costs.Length; i++)
            {
                // Entries are built in the same order as Costs, so stock entry i tracks the
                // resource of cost i.
                this.CurrentConstructionStock[i] = new ConstructionResourceStock(constructibleElement.Costs[i].ResourceName);
            }
        }
        // The four-argument constructor overwrites this default position once this constructor
        // returns.
        this.WorldPosition = WorldPosition.Zero;
	}

	public Construction(ConstructibleElement constructibleElement, GameEntityGUID guid, StaticString affinityMappingName, WorldPosition worldPosition) : this(constructibleElement, guid, affinityMappingName)
	{
        this.WorldPosition = worldPosition;
	}

	public static Construction Instantiate(ConstructibleElement constructibleElement, GameEntityGUID guid, StaticString affinityMappingName)
	{
		Construction construction = new Construction(constructibleElement, guid, affinityMappingName);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		// With no database or no "ClassConstruction" entry, the construction is returned without
		// that descriptor.
		if (database != null && database.TryGetValue("ClassConstruction", out descriptor))
		{
			construction.AddDescriptor(descriptor, false);
		}
		return construction;
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		this.ConstructibleElement = null;
        // The stock is swapped for an empty array instead of null.
        this.CurrentConstructionStock = new ConstructionResourceStock[0];
	}

    System.Collections.Generic.IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		return this.ConstructibleElement.Descriptors;
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}

	/// <summary>
	/// Both overloads run the same reflection check; passing true means the attribute also counts
	/// when it is declared on a base type of the element.
	/// </summary>
	bool IWorldEntityMappingOverride.TryResolve(out string mappingName)
	{
		if (this.ConstructibleElement != null)
		{
			object[] customAttributes = this.ConstructibleElement.GetType().GetCustomAttributes(typeof(WorldPlacementCursorAttribute), true);
			if (customAttributes != null && customAttributes.Length > 0)
			{
				mappingName = "ClassConstruction";
				return true;
			}
		}
		mappingName = string.Empty;
		return false;
	}

	bool IWorldEntityMappingOverride.TryResolve(out InterpreterContext context)
	{
		if (this.ConstructibleElement != null)
		{
			object[] customAttributes = this.ConstructibleElement.GetType().GetCustomAttributes(typeof(WorldPlacementCursorAttribute), true);
			if (customAttributes != null && customAttributes.Length > 0)
			{
				context = new InterpreterContext(null);
                context.Register("ConstructibleElementName", this.ConstructibleElement.Name);
                context.Register("ConstructibleElementCategory", this.ConstructibleElement.Category);
				// A leading "AffinityMapping" prefix is cut off before registering, so
				// "AffinityMappingX" is registered as "X", while a name without the prefix is kept
				// whole.
				string affinityMappingKey = "AffinityMapping";
				string affinityMapping = this.AffinityMappingName;
				if (affinityMapping.StartsWith(affinityMappingKey))
				{
					affinityMapping = affinityMapping.Substring(affinityMappingKey.Length);
				}
				context.Register(affinityMappingKey, affinityMapping);
				if (this.ConstructibleElement is PointOfInterestImprovementDefinition)
				{
                    if (pointOfInterestTemplateDatabase == null)
                    {
						pointOfInterestTemplateDatabase = Databases.GetDatabase<PointOfInterestTemplate>(false);
                    }
					PointOfInterestTemplate pointOfInterestTemplate;
					string value = ((PointOfInterestImprovementDefinition)this.ConstructibleElement).PointOfInterestTemplateName;
					// If the template is not found, only the three keys above are registered and
					// the method still returns true.
					if (pointOfInterestTemplateDatabase.TryGetValue(value, out pointOfInterestTemplate))
					{
						foreach (KeyValuePair<StaticString, string> keyValuePair in pointOfInterestTemplate.Properties)
						{
							context.Register(keyValuePair.Key, keyValuePair.Value);
						}
					}
				}
				return true;
			}
		}
		context = null;
		return false;
	}

	/// <summary>
	/// Reads fields in the order WriteXml writes them. If the element name is not in the database,
	/// ConstructibleElement keeps its current value, which is null after the parameterless
	/// constructor.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
        this.GUID = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
        this.AffinityMappingName = reader.GetAttribute("AffinityMappingName");
		base.ReadXml(reader);
        this.ConstructibleElementName = reader.ReadElementString("ConstructibleElementName");
        IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(true);
        ConstructibleElement constructibleElement = null;
        if (database.TryGetValue(this.ConstructibleElementName, out constructibleElement))
        {
            this.ConstructibleElement = constructibleElement;
        }
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
		// Count is read before ReadStartElement because it is an attribute of the Resources start
		// tag.
		int stockCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Resources");
		// When Count is 0 or less, CurrentConstructionStock is not assigned here and keeps its
		// current value.
		if (stockCount > 0)
		{
            this.CurrentConstructionStock = new ConstructionResourceStock[stockCount];
			for (int i = 0; i < stockCount; i++)
			{
				// Each Stock element is empty, so its attributes are read before stepping into and
				// out of it.
				string propertyName = reader.GetAttribute("PropertyName");
				float stockValue = reader.GetAttribute<float>("Value");
				reader.ReadStartElement("Stock");
				reader.ReadEndElement("Stock");
                this.CurrentConstructionStock[i] = new ConstructionResourceStock(propertyName)
				{
					Stock = stockValue
				};
			}
		}
		reader.ReadEndElement("Resources");
	}

	public override void WriteXml(XmlWriter writer)
	{
        writer.WriteAttributeString<ulong>("GUID", (ulong)this.GUID);
        writer.WriteAttributeString<string>("AffinityMappingName", this.AffinityMappingName);
		base.WriteXml(writer);
		// Unit designs are saved under FullName, and ReadXml looks that string up in the
		// constructible element database.
		string value = ((this.ConstructibleElement as UnitDesign) != null) ? (this.ConstructibleElement as UnitDesign).FullName : this.ConstructibleElement.Name;
		writer.WriteElementString("ConstructibleElementName", value);
		IXmlSerializable worldPosition = this.WorldPosition;
		writer.WriteElementSerializable<IXmlSerializable>(ref worldPosition);
		writer.WriteStartElement("Resources");
        // A null stock is written as Count 0 with no Stock children.
        if (this.CurrentConstructionStock == null)
        {
            writer.WriteAttributeString<int>("Count", 0);
        }
        else
        {
            writer.WriteAttributeString<int>("Count", this.CurrentConstructionStock.Length);
            for (int i = 0; i < this.CurrentConstructionStock.Length; i++)
            {
                writer.WriteStartElement("Stock");
                writer.WriteAttributeString<StaticString>("PropertyName", this.CurrentConstructionStock[i].PropertyName);
                writer.WriteAttributeString<float>("Value", this.CurrentConstructionStock[i].Stock);
                writer.WriteEndElement();
            }
        }
		writer.WriteEndElement();
	}
}
