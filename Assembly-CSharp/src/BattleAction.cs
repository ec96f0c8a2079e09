/*
 * Abstract battle action read from XML data. The serializer fills the name, subcategory, effects,
 * extra data, periods, prerequisites and priority, and GetData filters the extra data by exact
 * type. Its category is always the fixed ReadOnlyCategory.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;

public abstract class BattleAction : IDatatableElement, ICategoryProvider
{
	public enum State
	{
		Available,
		Selected,
		Incantation,
		InProgress,
		Cooldown,
		Finished,
		None
	}

    public static readonly string ReadOnlyCategory = "BattleAction";

	#region Properties
	[XmlIgnore]
	Cyrotor.StaticString ICategoryProvider.Category
	{
		get
		{
			return ReadOnlyCategory;
		}
	}

	[XmlIgnore]
	public Cyrotor.StaticString SubCategory { get; private set; }

	/// <summary>
	/// Each BattleEffects or BattleEffectsArea element becomes one array entry, typed by its
	/// element name.
	/// </summary>
	[XmlElement(ElementName = "BattleEffects", Type = typeof(BattleEffects))]
	[XmlElement(ElementName = "BattleEffectsArea", Type = typeof(BattleEffectsArea))]
	public BattleEffects[] BattleEffects { get; set; }

	[XmlArray("BattleActionData")]
	[XmlArrayItem(ElementName = "Projectile", Type = typeof(BattleActionData_Projectile))]
	public BattleActionData[] Data { get; set; }

	[XmlElement(ElementName = "Period", Type = typeof(BattlePeriod))]
	public BattlePeriod[] Periods { get; set; }

	[XmlElement(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
	[XmlElement(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlAttribute]
	public Int32 Priority { get; set; }
	#endregion

	#region IDatatableElement

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get 
		{
			// The cast allows a null check, and an unset name is written as an empty string.
			if (null != (StaticString)this.Name)
			{
				return this.Name.ToString();
			}
			return string.Empty;
		}
		// Reading the attribute sets Name to a new StaticString built from the text.
		set { this.Name = new StaticString(value); }
	}
	#endregion

	#region XML serialization
	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			if (null != (StaticString)this.SubCategory)
			{
				return this.SubCategory.ToString();
			}
			return string.Empty;
		}
		set { this.SubCategory = new StaticString(value); }
	}
	#endregion

	[XmlAttribute]
	public bool CanBeAppliedByDeadUnit { get; set; }

	public BattleAction()
	{
		// Stays false unless the data sets this attribute.
		this.CanBeAppliedByDeadUnit = false;
	}

	/// <summary>
	/// Returns the data entries whose runtime type equals T exactly, so subclasses of T are left
	/// out. If Data is null the result is an empty array. For example,
	/// GetData&lt;BattleActionData_Projectile&gt;() returns only the Projectile elements.
	/// </summary>
	public T[] GetData<T> () where T : BattleActionData
	{
		if (this.Data == null)
		{
			return new T[0];
		}

		List<T> subData = new List<T> ();

		for (int i = 0; i < this.Data.Length; ++i)
		{
			if (this.Data[i].GetType() == typeof(T))
			{
                subData.Add((this.Data[i]) as T);
			}
		}

		return subData.ToArray();
	}
}
