using System.Collections.Generic;
using System.Linq;

namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// The query of the Any element: one object of its source, picked at random.
    /// </summary>
    public class XmlQueryAny : XmlQuery
    {
        private static readonly System.Random Random = new System.Random();

        public override IEnumerable<object> Execute(IDictionary<string, object> variables)
        {
            List<object> selection = base.Execute(variables).ToList();
            if (selection.Count == 0)
            {
                return selection;
            }

            return new[] { selection[XmlQueryAny.Random.Next(selection.Count)] };
        }
    }
}
