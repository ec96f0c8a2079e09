/*
 * Describes where a resource is held and which simulation properties store its maximum, its
 * minimum, its stock, its net value and its count. Each property name can be given as an XML
 * element, and any left unset is derived from Name when the Name attribute is assigned. Name has
 * no public setter, so that XML attribute is the only way to set it and the only trigger for the
 * derived defaults.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class ResourceLocationDefinition
{
    /// <summary>
    /// Backing field for Name; only XmlSerializableName writes it.
    /// </summary>
    private StaticString name;

    [XmlIgnore]
    public SimulationPath LocationPath { get; set; }

    [XmlIgnore]
    public StaticString MaximumResourceStockPropertyName { get; set; }

    [XmlIgnore]
    public StaticString MinimumResourceStockPropertyName { get; set; }

    [XmlIgnore]
    public StaticString Name
    {
        get
        {
            return this.name;
        }
    }

    [XmlIgnore]
    public StaticString NetResourcePropertyName { get; set; }

    [XmlIgnore]
    public StaticString ResourceCountPropertyName { get; set; }

    [XmlIgnore]
    public StaticString ResourceStockPropertyName { get; set; }

    /// <summary>
    /// Converts the XML path text to a SimulationPath when reading and back to text when writing.
    /// </summary>
    [XmlAttribute("LocationPath")]
    public string XmlSerializableLocationPath
    {
        get
        {
            return this.LocationPath.ToString();
        }
        set
        {
            this.LocationPath = new SimulationPath(value);
        }
    }

    [XmlElement("MaximumStockPropertyName")]
    public string XmlSerializableMaximumResourceStockPropertyName
    {
        get
        {
            return this.MaximumResourceStockPropertyName;
        }
        set
        {
            // Empty or missing element text is ignored here and in the setters below, so a name
            // already derived from Name is never wiped out.
            if (!string.IsNullOrEmpty(value))
            {
                this.MaximumResourceStockPropertyName = value;
            }
        }
    }

    [XmlElement("MinimumStockPropertyName")]
    public string XmlSerializableMinimumResourceStockPropertyName
    {
        get
        {
            return this.MinimumResourceStockPropertyName;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                this.MinimumResourceStockPropertyName = value;
            }
        }
    }

    [XmlElement("CountPropertyName")]
    public string XmlSerializableResourceCountPropertyName
    {
        get
        {
            return this.ResourceCountPropertyName;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                this.ResourceCountPropertyName = value;
            }
        }
    }

    [XmlElement("NetPropertyName")]
    public string XmlSerializableResourceNetPropertyName
    {
        get
        {
            return this.NetResourcePropertyName;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                this.NetResourcePropertyName = value;
            }
        }
    }

    [XmlElement("StockPropertyName")]
    public string XmlSerializableResourceStockPropertyNamePropertyName
    {
        get
        {
            return this.ResourceStockPropertyName;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                this.ResourceStockPropertyName = value;
            }
        }
    }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.name;
        }
        set
        {
            // XmlSerializer reads attributes before child elements, so the defaults are filled
            // here first and any explicit elements then replace them.
            this.name = value;
            this.InititializeResourceLocationDefinition();
        }
    }

    /// <summary>
    /// Fills each still-empty property name from Name. For example, Name "Ore" gives
    /// MaximumOreStock, MinimumOreStock, NetOre, OreStock and OreCount. Names that are already set
    /// are kept, and an empty Name derives nothing.
    /// </summary>
    private void InititializeResourceLocationDefinition()
    {
        if (!StaticString.IsNullOrEmpty(this.Name))
        {
            if (StaticString.IsNullOrEmpty(this.MaximumResourceStockPropertyName))
            {
                this.MaximumResourceStockPropertyName = "Maximum" + this.Name + "Stock";
            }
            if (StaticString.IsNullOrEmpty(this.MinimumResourceStockPropertyName))
            {
                this.MinimumResourceStockPropertyName = "Minimum" + this.Name + "Stock";
            }
            if (StaticString.IsNullOrEmpty(this.NetResourcePropertyName))
            {
                this.NetResourcePropertyName = "Net" + this.Name;
            }
            if (StaticString.IsNullOrEmpty(this.ResourceStockPropertyName))
            {
                this.ResourceStockPropertyName = this.Name + "Stock";
            }
            if (StaticString.IsNullOrEmpty(this.ResourceCountPropertyName))
            {
                this.ResourceCountPropertyName = this.Name + "Count";
            }
        }
    }
}
