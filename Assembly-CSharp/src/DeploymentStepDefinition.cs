/*
 * Settings for one deployment step, loaded from XML attributes, covering army spawning, attacks,
 * city sieges, durations and roaming army limits; the constructor's values stand for any attribute
 * the XML leaves out.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;


public class DeploymentStepDefinition : IDatatableElement
{
	public DeploymentStepDefinition()
	{
		this.XmlSerializableName = string.Empty;
		this.ArmySpawnAllowed = false;
		this.ArmyAttackAllowed = false;
		this.CityAttackAllowed = false;
		this.CitySiegeAllowed = false;
		this.CitySiegeDuration = 10;
		this.BaseDuration = 10;
		this.StayInRegion = true;
		this.MaxArmyPerVillageModifier = 0f;
		this.MaxRoamingArmySize = 0;
		this.Name  =  "INVALID";
		this.Order = -1;
		this.RandomRange = 0f;
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	/// <summary>
	/// Name is a StaticString, so it is read and written through this string property under the
	/// attribute Name.
	/// </summary>
	[XmlAttributeAttribute("Name")]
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

	[XmlAttribute]
	public bool StayInRegion { get; private set; }

	[XmlAttribute]
	public int Order { get; private set; }

	[XmlIgnore]
	public int BaseDuration { get; private set; }

	/// <summary>
	/// BaseDuration is stored as text so that "Infinity" can map to int.MaxValue and back; any
	/// other value goes through int.Parse, which throws on non-numeric text, so "12" gives 12.
	/// </summary>
	[XmlAttributeAttribute(AttributeName = "BaseDuration")]
	public string XmlSerializableBaseDuration
	{
		get
		{
			if (this.BaseDuration == int.MaxValue)
			{
				return "Infinity";
			}
			return this.BaseDuration.ToString();
		}
		set
		{
			if (value == "Infinity")
			{
				this.BaseDuration = int.MaxValue;
			}
			else
			{
				this.BaseDuration = int.Parse(value);
			}
		}
	}

	[XmlAttribute]
	public float RandomRange { get; private set; }

	[XmlAttribute]
	public float MaxArmyPerVillageModifier { get; private set; }

	[XmlAttribute]
	public int MaxRoamingArmySize { get; private set; }

	[XmlAttribute]
	public bool ArmySpawnAllowed { get; private set; }

	[XmlAttribute]
	public bool ArmyAttackAllowed { get; private set; }

	[XmlAttribute]
	public bool CityAttackAllowed { get; private set; }

	[XmlAttribute]
	public bool CitySiegeAllowed { get; private set; }

	[XmlAttribute]
	public int CitySiegeDuration { get; private set; }
}
