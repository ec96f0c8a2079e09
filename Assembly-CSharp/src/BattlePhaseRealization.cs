/*
 * Holds a round duration read from the RoundDuration XML element. The parameterless constructor
 * lets the XML serializer create instances.
 */
using System.Xml.Serialization;


using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;

[System.Serializable]
public class BattlePhaseRealization
{
    public BattlePhaseRealization()
    {
    }

    [XmlElement("RoundDuration")]
    public float RoundDuration { get; set; }
}
