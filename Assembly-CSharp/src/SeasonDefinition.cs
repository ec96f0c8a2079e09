/*
 * Describes a season loaded from XML data tables: its name, the season that follows it, a
 * randomness value, a duration curve reference, global simulation tags, and groups of simulation
 * descriptor references guarded by prerequisites. GetSimulationDescriptorReferences gathers the
 * references of each group whose prerequisites all pass in the given context, or of every group
 * when no usable context is given.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

public class SeasonDefinition : DatatableElement
{
    public static readonly string ReadOnlyDefaultClass = "ClassSeason";

    public SeasonDefinition()
    {
        // Every season starts with this class name; DefaultClass is excluded from XML, so the
        // serializer never sets it.
        this.DefaultClass = ReadOnlyDefaultClass;
    }

    [XmlIgnore]
    public Cyrotor.StaticString DefaultClass { get; protected set; }

    [XmlElement]
    public string FollowingSeason { get; set; }

    [XmlElement]
    public string SeasonName { get; set; }

    [XmlElement]
    public int Randomness { get; set; }

    [XmlElement]
    public XmlNamedReference SeasonDurationCurveReference { get; set; }

    [XmlElement(ElementName = "SimulationGlobalTag")]
    public string[] SimulationGlobalTags { get; protected set; }

    [XmlElement(ElementName = "SimulationData")]
    public SimulationData[] SimulationDatas { get; protected set; }

    /// <summary>
    /// Returns a new list on each call, empty when there are no simulation data groups; groups with
    /// no descriptor references are skipped.
    /// </summary>
    public List<SimulationDescriptorReference> GetSimulationDescriptorReferences(SimulationObjectWrapper context = null)
    {
        List<SimulationDescriptorReference> allLinks = new List<SimulationDescriptorReference>();

        if (this.SimulationDatas == null || this.SimulationDatas.Length == 0)
        {
            return allLinks;
        }

        // Prerequisites are checked only when the context has a simulation object; otherwise every
        // group with references is included.
        bool hasContext = context != null && context.SimulationObject != null;
        for (int simulationDataOffset = 0; simulationDataOffset < this.SimulationDatas.Length; simulationDataOffset++)
        {
            SeasonDefinition.SimulationData simulationData = this.SimulationDatas[simulationDataOffset];

            if (simulationData.SimulationDescriptorReferences == null)
            {
                continue;
            }

            // The group is kept while this stays true, and the first failing prerequisite stops
            // the checks. With group A holding one failing prerequisite and group B none, only B's
            // references are returned; with a null context both are.
            bool outOfContext = true;
            if (simulationData.Prerequisites != null && hasContext)
            {
                for (int prerequisiteOffset = 0; prerequisiteOffset < simulationData.Prerequisites.Length; prerequisiteOffset++)
                {
                    Prerequisite prerequisite = simulationData.Prerequisites[prerequisiteOffset];
                    if (!prerequisite.Check(context))
                    {
                        outOfContext = false;
                        break;
                    }
                }
            }

            if (outOfContext)
            {
                allLinks.AddRange(simulationData.SimulationDescriptorReferences);
            }
        }

        return allLinks;
    }

    /// <summary>
    /// One group of descriptor references together with the prerequisites that gate it.
    /// </summary>
    public struct SimulationData
    {
        /// <summary>
        /// Each element name maps to its own prerequisite type, so one list can mix path,
        /// interpreter and technology prerequisites.
        /// </summary>
        [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
        [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
        [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
        public Prerequisite[] Prerequisites { get; set; }

        [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
        public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }
    }
}
