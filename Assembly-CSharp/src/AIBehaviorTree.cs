/*
 * Lets a behaviour tree be loaded and saved as XML as a datatable element, and carries runtime
 * state for the AI running it. ReadXml and WriteXml hand the tree's Root node to the serializer
 * held in the static XmlSerializer property, which all instances share. CreateXmlSerializer builds
 * such a serializer for BehaviourTreeNode from the overrides in T's database and the element types
 * declared on one of T's members. Only Name goes to XML, as an attribute; Release clears the
 * commander and the variables.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
public class AIBehaviorTree : BehaviourTree, Cyrotor.Xml.Serialization.IXmlSerializable, IDatatableElement
{
	public AIBehaviorTree()
	{
		// Both constructors start with an empty variable dictionary and error code 0; the
		// dictionary is never replaced afterwards, only emptied.
		this.Variables = new Dictionary<StaticString, object>();
		this.ErrorCode = 0;
	}
	public AIBehaviorTree(BehaviourTreeNode root) : base(root, true)
	{
		this.Variables = new Dictionary<StaticString, object>();
		this.ErrorCode = 0;
	}
	public static XmlSerializer XmlSerializer { get; set; }
	/// <summary>
	/// Returns null when the database lookup gives nothing usable as Database&lt;T&gt;. Otherwise
	/// the serializer reads and writes a BehaviourTreeNode under an unqualified element named Root,
	/// and it knows the element types declared on T's member rootMemberName.
	/// </summary>
	public static XmlSerializer CreateXmlSerializer<T>(string rootMemberName) where T : IDatatableElement
	{
		Database<T> database = Databases.GetDatabase<T>(false) as Database<T>;
		if (database != null)
		{
			XmlExtraType[] extraTypes = null;
			XmlAttributeOverride[] attributeOverrides = database.Overrides;
			Type[] types = new Type[0];
			if (!string.IsNullOrEmpty(rootMemberName))
			{
				types = AIBehaviorTree.GenerateExtraTypes<T>(rootMemberName, extraTypes);
			}
			XmlAttributeOverrides xmlOverrides = AIBehaviorTree.GenerateOverrides<AIBehaviorTree>(attributeOverrides, extraTypes);
			XmlRootAttribute root = new XmlRootAttribute
			{
				ElementName = "Root",
				Namespace = string.Empty
			};
			XmlSerializer result = new XmlSerializer(typeof(BehaviourTreeNode), xmlOverrides, types, root, string.Empty);
			return result;
		}
		return null;
	}
	/// <summary>
	/// The whole tree is read or written through this class's serializer; with none set, the
	/// tree element is skipped on load and written empty on save.
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		// Consumes this tree's own wrapper element first, so the serializer or the skip starts on
		// the inner Root element.
		reader.ReadStartElement();
		if (AIBehaviorTree.XmlSerializer != null)
		{
			base.Root = (BehaviourTreeNode)AIBehaviorTree.XmlSerializer.Deserialize(reader.Reader);
		}
		else
		{
			reader.Skip("Root");
		}
	}
	/// <summary>
	/// Unlike ReadXml, writes no wrapper element of its own; the output is the Root node, or an
	/// empty Root element that ReadXml can skip when no serializer is set.
	/// </summary>
	public void WriteXml(XmlWriter writer)
	{
		if (AIBehaviorTree.XmlSerializer != null)
		{
			AIBehaviorTree.XmlSerializer.Serialize(writer.Writer, base.Root);
		}
		else
		{
			writer.WriteStartElement("Root");
			writer.WriteEndElement();
		}
	}
	/// <summary>
	/// Reads only the first public instance or static member of T with that name, and returns the
	/// Type of each XmlElementAttribute on it, inherited ones included; a missing member gives an
	/// empty array.
	/// </summary>
	private static Type[] GenerateExtraTypes<T>(string rootMemberName, XmlExtraType[] extraTypes)
	{
		List<Type> elementTypes = new List<Type>();
		MemberInfo[] member = typeof(T).GetMember(rootMemberName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
		if (member != null && member.Length > 0)
		{
			object[] customAttributes = member[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
			if (customAttributes != null)
			{
				for (int i = 0; i < customAttributes.Length; i++)
				{
					Type type = ((XmlElementAttribute)customAttributes[i]).Type;
					elementTypes.Add(type);
				}
			}
		}
		return elementTypes.ToArray();
	}
	/// <summary>
	/// Each entry with a DataType, a non-empty Name and a non-null ExtraTypes list gets a fresh
	/// XmlAttributes holding the member's own XmlElement attributes plus one element per extra
	/// type. Other entries are ignored, and null input gives an empty set.
	/// </summary>
	private static XmlAttributeOverrides GenerateOverrides<U>(XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes)
	{
		XmlAttributeOverrides xmlAttributeOverrides = new XmlAttributeOverrides();
		XmlAttributes xmlAttributes = new XmlAttributes();
		string elementName = string.Empty;
		Type typeFromHandle = typeof(U);
		if (overrides != null)
		{
			foreach (XmlAttributeOverride xmlAttributeOverride in overrides)
			{
				if (!(xmlAttributeOverride.DataType == null) && !string.IsNullOrEmpty(xmlAttributeOverride.Name))
				{
					if (xmlAttributeOverride.ExtraTypes != null)
					{
						xmlAttributes = new XmlAttributes();
						MemberInfo[] member = xmlAttributeOverride.DataType.GetMember(xmlAttributeOverride.Name);
						if (member != null && member.Length > 0)
						{
							object[] customAttributes = member[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
							if (customAttributes != null)
							{
								for (int j = 0; j < customAttributes.Length; j++)
								{
									xmlAttributes.XmlElements.Add((XmlElementAttribute)customAttributes[j]);
								}
							}
						}
						for (int k = 0; k < xmlAttributeOverride.ExtraTypes.Length; k++)
						{
							typeFromHandle = xmlAttributeOverride.ExtraTypes[k].DataType;
							// An extra type's element name is its XmlType TypeName, else the name
							// given in its entry, else the CLR type name; a type Foo with neither
							// becomes element Foo.
							XmlTypeAttribute xmlTypeAttribute = Attribute.GetCustomAttribute(typeFromHandle, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
							if (xmlTypeAttribute != null)
							{
								elementName = xmlTypeAttribute.TypeName;
							}
							else if (!string.IsNullOrEmpty(xmlAttributeOverride.ExtraTypes[k].Name))
							{
								elementName = xmlAttributeOverride.ExtraTypes[k].Name;
							}
							else
							{
								elementName = typeFromHandle.Name;
							}
							xmlAttributes.XmlElements.Add(new XmlElementAttribute(elementName, typeFromHandle));
						}
						typeFromHandle = xmlAttributeOverride.DataType;
						elementName = xmlAttributeOverride.Name;
						if (string.IsNullOrEmpty(elementName))
						{
							XmlTypeAttribute xmlTypeAttribute2 = Attribute.GetCustomAttribute(typeFromHandle, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
							if (xmlTypeAttribute2 != null)
							{
								elementName = xmlTypeAttribute2.TypeName;
							}
							else
							{
								elementName = typeFromHandle.Name;
							}
						}
						// The list is registered under the declaring type and member name, then
						// again under that member name on each type named by the member's
						// XmlElement attributes.
						xmlAttributeOverrides.Add(typeFromHandle, elementName, xmlAttributes);
						if (member != null && member.Length > 0)
						{
							object[] customAttributes2 = member[0].GetCustomAttributes(typeof(XmlElementAttribute), true);
							if (customAttributes2 != null)
							{
								for (int l = 0; l < customAttributes2.Length; l++)
								{
									typeFromHandle = ((XmlElementAttribute)customAttributes2[l]).Type;
									xmlAttributeOverrides.Add(typeFromHandle, elementName, xmlAttributes);
								}
							}
						}
					}
				}
			}
		}
		return xmlAttributeOverrides;
	}
	[XmlIgnore]
	public AICommander AICommander { get; set; }
	[XmlIgnore]
	public int ErrorCode { get; set; }
	[XmlIgnore]
	public StaticString Name { get; private set; }
	/// <summary>
	/// Exposes Name as the XML attribute Name, because the serializer ignores the StaticString
	/// property itself.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}
	[XmlIgnore]
	public Dictionary<StaticString, object> Variables { get; private set; }
	public override void Reset()
	{
		base.Reset();
	}
	public override void Release()
	{
		base.Release();
		this.AICommander = null;
		this.Variables.Clear();
	}
}
