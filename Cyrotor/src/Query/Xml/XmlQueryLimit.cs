using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// The query of the Limit element: the first Count objects of its source.
    /// </summary>
    public class XmlQueryLimit : XmlQuery
    {
        [XmlAttribute]
        public int Count { get; set; }

        public override IEnumerable<object> Execute(IDictionary<string, object> variables)
        {
            return base.Execute(variables).Take(this.Count).ToList();
        }
    }
}
