using System.Collections.Generic;

namespace Cyrotor.Query
{
    /// <summary>
    /// A query that a definition carries, read from its XML element (only the XML form exists so far): run over the
    /// named objects of its context, it selects objects. It is an abstract class, not an interface, because the
    /// definitions' XmlSerializer reads it (it cannot read a member of an interface type).
    /// </summary>
    public abstract class IQuery
    {
        /// <summary>
        /// Runs the query over the named objects of <paramref name="variables"/>; an unknown name selects nothing.
        /// </summary>
        public abstract IEnumerable<object> Execute(IDictionary<string, object> variables);
    }
}
