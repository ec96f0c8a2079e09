using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Cyrotor.Query.Xml
{
    /// <summary>
    /// A query read from XML (the From element): the path of what it selects, such as "X.$LocalizedName": its first
    /// token names an object of the context, each next token a property (or field) of the objects selected so far; a
    /// '$' before a token is allowed. A selected value that is a collection (not a string) stands for its elements.
    /// </summary>
    public class XmlQuery : IQuery
    {
        /// <summary>
        /// Gets or sets the path of what the query selects.
        /// </summary>
        [XmlAttribute("Source")]
        public string XmlSerializableSource { get; set; }

        public override IEnumerable<object> Execute(IDictionary<string, object> variables)
        {
            if (string.IsNullOrEmpty(this.XmlSerializableSource) || variables == null)
            {
                return Enumerable.Empty<object>();
            }

            string[] tokens = this.XmlSerializableSource.Split('.').Select(token => token.Trim().TrimStart('$')).ToArray();
            object root;
            if (!variables.TryGetValue(tokens[0], out root) || root == null)
            {
                return Enumerable.Empty<object>();
            }

            IEnumerable<object> selection = XmlQuery.Flatten(root);
            for (int index = 1; index < tokens.Length; index++)
            {
                string member = tokens[index];
                selection = selection.SelectMany(item => XmlQuery.Flatten(XmlQuery.GetMember(item, member))).ToList();
            }

            return selection.ToList();
        }

        private static IEnumerable<object> Flatten(object value)
        {
            if (value == null)
            {
                return Enumerable.Empty<object>();
            }

            IEnumerable enumerable = value as IEnumerable;
            if (enumerable != null && !(value is string))
            {
                return enumerable.Cast<object>().Where(item => item != null);
            }

            return new[] { value };
        }

        private static object GetMember(object item, string name)
        {
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;
            PropertyInfo property = item.GetType().GetProperty(name, Flags);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                return property.GetValue(item, null);
            }

            FieldInfo field = item.GetType().GetField(name, Flags);
            return field != null ? field.GetValue(item) : null;
        }
    }
}
