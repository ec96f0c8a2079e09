using System.Collections.Generic;
using System.Linq;

namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// The query of the Last element: the last object of its source, if any.
    /// </summary>
    public class XmlQueryLast : XmlQuery
    {
        public override IEnumerable<object> Execute(IDictionary<string, object> variables)
        {
            List<object> selection = base.Execute(variables).ToList();
            return selection.Skip(System.Math.Max(0, selection.Count - 1)).ToList();
        }
    }
}
