/*
 * Strategic plan named Conflict that adds no behaviour of its own. Running, XML reading and XML
 * writing all go straight to the AIStrategicPlan base.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class AIStrategicPlan_Conflict : AIStrategicPlan
{
    public AIStrategicPlan_Conflict()
			: base()
    {
        this.Name = "Conflict";
    }

    public override void Run()
    {
        base.Run();
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
    }
}
