/*
 * ICondition is the abstract base for DefCon conditions: a name bound to the XML "Name" attribute
 * and two Check overloads evaluated against a DefCon context.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;

public abstract class ICondition
{
    public ICondition()
    {
        this.XmlSerializableName = string.Empty;
    }

    #region Properties
    [XmlIgnore]
    public Cyrotor.StaticString Name { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return this.Name; }
        set { this.Name = value; }
    }
    #endregion

    public abstract bool Check(AILayer_Defcon.DefConContext context);
    public abstract bool Check(AILayer_Defcon.DefConContext context, InterpreterContext interpreterContext);
}
