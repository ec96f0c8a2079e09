/// <summary>
/// Describes one approval band loaded from a datatable: an approval range bounded by
/// MinimalApproval and MaximalApproval, a name, a target class, and references to attached
/// simulation descriptors.
/// </summary>
public class ApprovalStatus : Cyrotor.Unity.Framework.IDatatableElement
{
    /// <summary>
    /// This is a cache that the reference helper fills or reuses through ref whenever
    /// SimulationDescriptors is read.
    /// </summary>
    private Cyrotor.Unity.Simulation.SimulationDescriptor[] simulationDescriptors;

    public ApprovalStatus()
    {
    }

    [System.Xml.Serialization.XmlAttribute]
    public int MinimalApproval { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public int MaximalApproval { get; set; }

    [System.Xml.Serialization.XmlIgnore]
    public Cyrotor.StaticString Name { get; set; }

    [System.Xml.Serialization.XmlIgnore]
    public Cyrotor.StaticString TargetClass { get; set; }

    [System.Xml.Serialization.XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference))]
    public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

    [System.Xml.Serialization.XmlIgnore]
    public Cyrotor.Unity.Simulation.SimulationDescriptor[] SimulationDescriptors
    {
        get
        {
            // The XML references are resolved into descriptors by the helper, with the cache field
            // passed by ref.
            return Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.simulationDescriptors);
        }
    }

    /// <summary>
    /// Name and TargetClass are StaticString properties marked XmlIgnore. This wrapper and the one
    /// below carry them through XML as plain string attributes and convert the value in each
    /// direction.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }

    [System.Xml.Serialization.XmlAttribute("TargetClass")]
    public string XmlSerializableTargetClass
    {
        get
        {
            return this.TargetClass;
        }
        set
        {
            this.TargetClass = value;
        }
    }
}
