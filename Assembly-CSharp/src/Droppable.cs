/*
 * Abstract base for reward drops that can be read and written as XML or binary and shown in the
 * GUI. Subclasses supply the four serialization methods. The base keeps Weight, which starts at 1,
 * and builds display text by localizing "%" plus the runtime type name. It then fills each {Name}
 * placeholder with a public property value read by reflection.
 */
using System;
using System.Reflection;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;


/// <summary>
/// Base of all reward drops. Weight defaults to 1.
/// </summary>
public abstract class Droppable : IXmlSerializable, IBinarySerializable, IDroppable
{
    public Droppable()
    {
        this.Weight = 1;
    }

    // Xml Serialization Attributes
    [System.Xml.Serialization.XmlAttribute]
    public int Weight { get; set; }

    // Xml and Binary Serialization Methods
    public abstract void ReadXml(XmlReader reader);
    public abstract void WriteXml(XmlWriter writer);
    public abstract void Deserialize(System.IO.BinaryReader reader);
    public abstract void Serialize(System.IO.BinaryWriter writer);

    // GUI Internationalization
	public string ToGuiString()
	{
        Type type = this.GetType();
		// The runtime type is used, so DroppableArmyDefinition looks up
		// "%DroppableArmyDefinition".
		string localizationKey = "%" + type.Name;
		string localizedText = AgeLocalizer.Instance.LocalizeString(localizationKey);
		int openIndex = localizedText.IndexOf('{');
		while (openIndex != -1)
		{
			int closeIndex = localizedText.IndexOf('}', openIndex);
			if (closeIndex == -1)
			{
				// A brace with no closing brace ends substitution and leaves the rest of the text
				// as it is.
				break;
			}
			string oldValue = localizedText.Substring(openIndex, closeIndex - openIndex + 1);
			string name = localizedText.Substring(openIndex + 1, closeIndex - openIndex - 1);
			string newValue = string.Empty;
			// Matching ignores case, so "{weight}" gives "1" under the default Weight; an unknown
			// name or null value removes the placeholder.
			PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
			if (property != null)
			{
				object value = property.GetValue(this, null);
				if (value != null)
				{
					newValue = value.ToString();
				}
			}
			localizedText = localizedText.Replace(oldValue, newValue);
			openIndex = localizedText.IndexOf('{');
		}
		// An empty localization falls back to the "%TypeName" key.
		if (string.IsNullOrEmpty(localizedText))
		{
			localizedText += localizationKey;
		}
		return localizedText;
	}

	public virtual string TooltipClass { get; set; }
	public virtual void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire) 
    {
		// By default both class and content are cleared.
		tooltip.Class = string.Empty;
		tooltip.Content = string.Empty;
	}

}
