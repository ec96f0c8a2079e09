using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View.Mapping.Xml
{
    /// <summary>
    /// A database row that tells how to build the GameObject of a world entity: a tree of nodes, each naming a prefab
    /// (a blank object when none loads) and, optionally, a condition on the simulation object that it is shown for.
    /// </summary>
    public class XmlMapping : IDatatableElement
    {
        [XmlIgnore]
        public StaticString Name { get; set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlElement("Node")]
        public Node[] Nodes { get; set; }

        /// <summary>
        /// One object of the mapping, with the objects placed under it.
        /// </summary>
        public class Node
        {
            /// <summary>
            /// The name of the object made for the node (the prefab's name when empty).
            /// </summary>
            [XmlAttribute]
            public string Name { get; set; }

            /// <summary>
            /// The resource path of the prefab to instantiate.
            /// </summary>
            [XmlAttribute]
            public string Prefab { get; set; }

            /// <summary>
            /// An interpreter expression on the simulation object; the node and its children are skipped when it is
            /// false or zero. No condition: always made.
            /// </summary>
            [XmlAttribute]
            public string Condition { get; set; }

            [XmlElement("Node")]
            public Node[] Children { get; set; }
        }
    }
}
