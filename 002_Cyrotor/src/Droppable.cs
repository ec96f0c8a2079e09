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
		string text = "%" + type.Name;
		string text2 = AgeLocalizer.Instance.LocalizeString(text);
		int num = text2.IndexOf('{');
		while (num != -1)
		{
			int num2 = text2.IndexOf('}', num);
			if (num2 == -1)
			{
				break;
			}
			string oldValue = text2.Substring(num, num2 - num + 1);
			string name = text2.Substring(num + 1, num2 - num - 1);
			string newValue = string.Empty;
			PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
			if (property != null)
			{
				object value = property.GetValue(this, null);
				if (value != null)
				{
					newValue = value.ToString();
				}
			}
			text2 = text2.Replace(oldValue, newValue);
			num = text2.IndexOf('{');
		}
		// An empty localization falls back to the "%TypeName" key.
		if (string.IsNullOrEmpty(text2))
		{
			text2 += text;
		}
		return text2;
	}

	public virtual string TooltipClass { get; set; }
	public virtual void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire) 
    {
		tooltip.Class = string.Empty;
		tooltip.Content = string.Empty;
	}

}
