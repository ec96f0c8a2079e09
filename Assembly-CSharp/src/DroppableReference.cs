/*
 * Serves as the base for droppables that point at a database entry of type T by name. The name is
 * kept as a StaticString and exposed to XML as a string attribute; the binary form and the
 * ReferenceName element carry it as a single string. The localized name and GUI symbol are looked
 * up on first use and cached. FindReference resolves the name against the T database on every call
 * without caching.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;

public abstract class DroppableReference<T> : Droppable where T : DatatableElement
{
	private string localizedReferenceName;

	private string symbol;

	[XmlIgnore]
	public StaticString GuiLocalizedName
	{
		get
		{
			return new StaticString(this.LocalizedReferenceName);
		}
	}

	[XmlIgnore]
	public StaticString GuiSymbol
	{
		get
		{
			return new StaticString(this.Symbol);
		}
	}

	[XmlIgnore]
	public string LocalizedReferenceName
	{
		get
		{
			// Tries the GUI element keyed by Name and localizes its title. A missing database, a
			// missing element or an empty title all fall back to Name itself.
			if (string.IsNullOrEmpty(this.localizedReferenceName))
			{
				IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
				GuiElement guiElement;
				if (database != null && database.TryGetValue(this.Name, out guiElement))
				{
					this.localizedReferenceName = guiElement.Title;
					this.localizedReferenceName = AgeLocalizer.Instance.LocalizeString(this.localizedReferenceName);
				}
				if (string.IsNullOrEmpty(this.localizedReferenceName))
				{
					this.localizedReferenceName = this.Name;
				}
			}
			return this.localizedReferenceName;
		}
	}

	[XmlIgnore]
	public string Symbol
	{
		get
		{
			// TryFormatSymbol writes into the cached field through ref; while that field stays
			// empty, each read asks the GUI service again.
			if (string.IsNullOrEmpty(this.symbol))
			{
				IGuiService service = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
				service.TryFormatSymbol(this.Name, ref this.symbol);
			}
			return this.symbol;
		}
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		private set;
	}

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

	public DroppableReference()
	{
	}

	public DroppableReference(string reference)
	{
		this.Name = reference;
	}

	/// <summary>
	/// Returns null when the name is empty, when no T database is registered, or when no entry
	/// matches.
	/// </summary>
	public T FindReference()
	{
		if (StaticString.IsNullOrEmpty(this.Name))
		{
			return (T)((object)null);
		}
		IDatabase<T> database = Databases.GetDatabase<T>(false);
		if (database == null)
		{
			return (T)((object)null);
		}
		T result;
		if (database.TryGetValue(this.Name, out result))
		{
			return result;
		}
		return (T)((object)null);
	}

	public override void ReadXml(XmlReader reader)
	{
		// Reads the enclosing start element and then ReferenceName, while WriteXml writes only the
		// ReferenceName element.
		reader.ReadStartElement();
		this.Name = reader.ReadElementString("ReferenceName");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString<StaticString>("ReferenceName", this.Name);
	}

	public override string ToString()
	{
		if (StaticString.IsNullOrEmpty(this.Name))
		{
			return string.Empty;
		}
		return this.Name.ToString();
	}

    public static implicit operator StaticString(DroppableReference<T> reference)
    {
        // A null reference converts to null instead of throwing.
        if (System.Object.ReferenceEquals(reference, null))
        {
            return null;
        }
        return reference.Name;
    }

    public static implicit operator string(DroppableReference<T> reference)
    {
        if (System.Object.ReferenceEquals(reference, null))
        {
            return null;
        }
        // Unlike the StaticString conversion, an empty name becomes string.Empty here.
        if (StaticString.IsNullOrEmpty(reference.Name))
        {
            return string.Empty;
        }
        return reference.Name.ToString();
    }

	public override void Deserialize(System.IO.BinaryReader reader)
	{
		this.Name = reader.ReadString();
	}

	public override void Serialize(System.IO.BinaryWriter writer)
	{
		writer.Write(this.Name);
	}
}
