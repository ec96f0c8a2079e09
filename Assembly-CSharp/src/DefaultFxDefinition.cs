/*
 * XML datatable entry for a default effect: a prefab, how it is played, an optional bone to attach
 * to, and a sound event. The string-typed properties hold the XML form. They convert to and from
 * the StaticString and enum properties that the serializer ignores.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor;
using System;
using System.Linq;
using System.Runtime;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class DefaultFxDefinition : IDatatableElement
{
	public enum FxActionType
	{
		Burst,
		Play,
		Stop
	}

	[XmlElement("BindToBone")]
	public bool BindToBone
	{
		get;
		set;
	}

	[XmlElement("EmiterCount")]
	public int EmiterCount
	{
		get;
		set;
	}

	[XmlElement("IsSoundPersistent")]
	public bool IsSoundPersistent
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		set;
	}

	[XmlElement("ReferenceBoneName")]
	public string ReferenceBoneName
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString ReferenceUnitMainSlotName
	{
		get;
		set;
	}

	[XmlElement("SoundEventName")]
	public string SoundEventName
	{
		get
		{
			if (this.SoundEventStaticName != null)
			{
				return this.SoundEventStaticName.ToString();
			}
			return string.Empty;
		}
		set
		{
			// Any XML value read back, even an empty one, yields a non-null StaticString.
			this.SoundEventStaticName = new StaticString(value);
		}
	}

	[XmlIgnore]
	public StaticString SoundEventStaticName
	{
		get;
		set;
	}

	[XmlElement("StartWithBoneOrientation")]
	public bool StartWithBoneOrientation
	{
		get;
		set;
	}

	[XmlElement("StopSoundImmediate")]
	public bool StopSoundImmediate
	{
		get;
		set;
	}

	[XmlElement("ActionType")]
	public string XmlSerializableActionType
	{
		get
		{
			return this.ActionType.ToString();
		}
		set
		{
			// Unknown text maps to the first value. "Play" gives index 1, but "play" or an
			// unlisted word gives -1, which is clamped to 0, Burst.
			this.ActionType = (FxActionType)Math.Max(0, Enum.GetNames(typeof(FxActionType)).ToList<string>().IndexOf(value));
		}
	}

	[XmlElement("FxPrefab")]
	public string XmlSerializableFxPrefabPath
	{
		get
		{
			if (this.FxPrefabPath != null)
			{
				return this.FxPrefabPath.ToString();
			}
			return string.Empty;
		}
		set
		{
			this.FxPrefabPath = new StaticString(value);
		}
	}

	[XmlIgnore]
	public FxActionType ActionType
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString FxPrefabPath
	{
		get;
		set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			if (this.Name != null)
			{
				return this.Name.ToString();
			}
			return string.Empty;
		}
		set
		{
			this.Name = new StaticString(value);
		}
	}

	[XmlElement("ReferenceUnitMainSlotName")]
	public string XmlSerializableReferenceUnitMainSlotName
	{
		get
		{
			return this.ReferenceUnitMainSlotName.ToString();
		}
		set
		{
			this.ReferenceUnitMainSlotName = value;
		}
	}

	/// <summary>
	/// Defaults used when an element is absent from the XML: one emitter, a sound that stops
	/// immediately and does not persist, and no bone binding or bone orientation.
	/// </summary>
	public DefaultFxDefinition()
	{
		this.StopSoundImmediate = true;
		this.IsSoundPersistent = false;
		this.BindToBone = false;
		this.StartWithBoneOrientation = false;
		this.EmiterCount = 1;
	}
}
