using System.Collections.Generic;
using System.Linq;

namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// The query of the First element: the first object of its source, if any.
    /// </summary>
    public class XmlQueryFirst : XmlQuery
    {
        public override IEnumerable<object> Execute(IDictionary<string, object> variables)
        {
            return base.Execute(variables).Take(1).ToList();
        }
    }
}
