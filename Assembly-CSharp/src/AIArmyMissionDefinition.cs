/*
 * Describes an AI army mission read from XML: a name, parameters that bind variable names to
 * positional indices, and one behaviour tree root. The serializer reaches the StaticString name
 * only through the string attribute wrapper.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;

public class AIArmyMissionDefinition : IDatatableElement
{
    public AIArmyMissionDefinition()
    {
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    public Parameter[] Parameters { get; set; }

    /// <summary>
    /// The XML element name picks the concrete root node type; for example, a Controller_Loop
    /// element yields a BehaviourTreeNode_Loop.
    /// </summary>
    [XmlElement(Type = typeof(BehaviourTreeNode_Sequence), ElementName = "Controller_Sequence")]
    [XmlElement(Type = typeof(BehaviourTreeNode_Parallel), ElementName = "Controller_Parallel")]
    [XmlElement(Type = typeof(BehaviourTreeNode_Loop), ElementName = "Controller_Loop")]
    [XmlElement(Type = typeof(BehaviourTreeNode_Selector), ElementName = "Controller_Selector")]
    public BehaviourTreeNode Root { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return Name;
        }
        set
        {
            Name = value;
        }
    }

    public class Parameter
    {
        public Parameter()
        {
        }

        [XmlAttribute]
        public string VarName { get; set; }

        [XmlAttribute]
        public int ParameterIndex { get; set; }
    }
}
