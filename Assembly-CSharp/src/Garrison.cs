/*
 * Keeps a garrison's units and its simulation tree in step. Adding a unit or setting a hero first
 * takes the unit out of any other garrison, then points the unit back here, attaches its
 * simulation object as a child and refreshes; removal undoes the same steps. The hero is held
 * apart from the standard list, and RemoveUnit hands it to SetHero(null), so either path can take
 * any unit. Encounter state is set by JoinEncounterAsContender and cleared by CleanAfterEncounter,
 * while UpdateLifeAfterEncounter removes and disposes dead units. Saves hold only standard units,
 * and reading them needs Empire set first.
 */
#region Header
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
#endregion

/// <summary>
/// A group of units owned by an empire (the base of Army and MinorEmpireGarrison): its standard units, its hero, and
/// its slot limit read from the MaximumUnitSlotCount property. The units are simulation children of the garrison.
/// </summary>
public abstract class Garrison : SimulationObjectWrapper, IGarrison
{
	protected Garrison()
	{
	}

	protected Garrison(StaticString name) : base(name)
	{
	}

	public event EventHandler<HeroChangeEventArgs> HeroChange;

	public event EventHandler<EventArgs> EncounterChange;

	/// <summary>
	/// Raised once for each standard unit added or removed, carrying that unit; hero changes raise
	/// HeroChange instead.
	/// </summary>
	public event CollectionChangeEventHandler StandardUnitCollectionChange;

	public abstract GameEntityGUID GUID { get; }

	public Empire Empire { get; set; }

	public Unit Hero { get; private set; }

	public Encounter Encounter { get; private set; }

	public bool IsInEncounter { get; private set; }

	public bool IsEmpty
	{
		get
		{
			return this.standardUnits.Count == 0 && this.Hero == null;
		}
	}

	public int CurrentUnitSlot
	{
		get
		{
			// The hero is not counted here, unlike in UnitsCount.
			return this.standardUnits.Count;
		}
	}

	public virtual int MaximumUnitSlot
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.MaximumUnitSlotCount);
		}
	}

	public ReadOnlyCollection<Unit> StandardUnits
	{
		get
		{
			// The wrapper reads the live list, so callers see later changes but cannot modify it.
			return this.standardUnits.AsReadOnly();
		}
	}

	/// <summary>
	/// The hero first, then the standard units.
	/// </summary>
	public IEnumerable<Unit> Units
	{
		get
		{
			if (this.Hero != null)
			{
				yield return this.Hero;
			}
			for (int index = 0; index < this.standardUnits.Count; index++)
			{
				yield return this.standardUnits[index];
			}
		}
	}

	public int UnitsCount
	{
		get
		{
			return this.standardUnits.Count + ((this.Hero != null) ? 1 : 0);
		}
	}

	public virtual void AddUnit(Unit unit)
	{
		// A unit already in the list is ignored, so adding it twice raises no second event.
		if (unit == null || this.standardUnits.Contains(unit))
		{
			return;
		}
		// Leaving the previous garrison first keeps a unit in one garrison at a time; that
		// garrison raises its own remove event.
		if (unit.Garrison != null && unit.Garrison != this)
		{
			unit.Garrison.RemoveUnit(unit);
		}
		this.standardUnits.Add(unit);
		unit.Garrison = this;
		base.AddChild(unit.SimulationObject);
		base.Refresh(false);
		this.OnStandardUnitCollectionChange(CollectionChangeAction.Add, unit);
	}

	public virtual bool RemoveUnit(Unit unit)
	{
		if (unit == null)
		{
			return false;
		}
		// The hero is not in standardUnits, so it is removed through SetHero, which raises
		// HeroChange.
		if (unit == this.Hero)
		{
			this.SetHero(null);
			return true;
		}
		if (!this.standardUnits.Remove(unit))
		{
			return false;
		}
		unit.Garrison = null;
		base.RemoveChild(unit.SimulationObject);
		base.Refresh(false);
		this.OnStandardUnitCollectionChange(CollectionChangeAction.Remove, unit);
		return true;
	}

	public bool RemoveUnit(GameEntityGUID guid)
	{
		// Units includes the hero, so the hero's GUID removes the hero.
		foreach (Unit unit in this.Units)
		{
			if (unit.GUID == guid)
			{
				return this.RemoveUnit(unit);
			}
		}
		return false;
	}

	public void ClearUnits()
	{
		// Walks backwards because each removal shrinks the list; a forward walk would skip every
		// other unit. The hero stays.
		for (int index = this.standardUnits.Count - 1; index >= 0; index--)
		{
			this.RemoveUnit(this.standardUnits[index]);
		}
	}

	/// <summary>
	/// Puts the hero in the garrison (null takes the present one out) and raises HeroChange.
	/// </summary>
	public virtual void SetHero(Unit hero)
	{
		Unit lastHero = this.Hero;
		// Setting the same hero again, null included, returns with no refresh and no event.
		if (lastHero == hero)
		{
			return;
		}
		if (lastHero != null)
		{
			lastHero.Garrison = null;
			base.RemoveChild(lastHero.SimulationObject);
		}
		this.Hero = hero;
		if (hero != null)
		{
			if (hero.Garrison != null && hero.Garrison != this)
			{
				hero.Garrison.RemoveUnit(hero);
			}
			hero.Garrison = this;
			base.AddChild(hero.SimulationObject);
		}
		base.Refresh(false);
		if (this.HeroChange != null)
		{
			this.HeroChange(this, new HeroChangeEventArgs(lastHero, hero));
		}
	}

	/// <summary>
	/// The garrison takes part in the encounter until CleanAfterEncounter; none (a released contender) leaves it out.
	/// </summary>
	public virtual void JoinEncounterAsContender(Encounter encounter)
	{
		this.Encounter = encounter;
		this.IsInEncounter = encounter != null;
		if (this.EncounterChange != null)
		{
			this.EncounterChange(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Units with no health left die.
	/// </summary>
	public virtual void UpdateLifeAfterEncounter(Encounter encounter)
	{
		// ToList takes a snapshot because RemoveUnit changes the collection during the walk. Each
		// unit is refreshed before its health is read, and a health of exactly 0 counts as dead.
		foreach (Unit unit in this.Units.ToList())
		{
			unit.Refresh(false);
			if (unit.GetPropertyValue(SimulationProperties.Health) <= 0f)
			{
				this.RemoveUnit(unit);
				unit.Dispose();
			}
		}
	}

	public virtual void CleanAfterEncounter(Encounter encounter)
	{
		this.Encounter = null;
		this.IsInEncounter = false;
		// Only a garrison that is also an ILockableTarget calls Lock with false under the
		// encounter's GUID.
		if (encounter != null && this is ILockableTarget)
		{
			((ILockableTarget)this).Lock(encounter.GUID, false);
		}
		if (this.EncounterChange != null)
		{
			this.EncounterChange(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Reads the simulation object, then the standard units, each on the design of its empire named in the save.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// Count is an attribute of the Units element, so it must be read before ReadStartElement
		// moves past it.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Units");
		for (int index = 0; index < count; index++)
		{
			// The GUID and design attributes are read before ReadElementSerializable consumes the
			// element, and the design is set before the unit's own data is read.
			Unit unit = new Unit(reader.GetAttribute<ulong>("GUID"));
			unit.UnitDesign = this.Empire.GetAgency<DepartmentOfDefense>().FindUnitDesign(reader.GetAttribute("UnitDesign"), reader.GetAttribute<uint>("UnitDesignRevision"));
			reader.ReadElementSerializable(ref unit);
			this.AddUnit(unit);
		}

		reader.ReadEndElement("Units");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Units");
		// The count tells ReadXml how many elements follow; the hero is not written.
		writer.WriteAttributeString("Count", this.standardUnits.Count);
		for (int index = 0; index < this.standardUnits.Count; index++)
		{
			Unit unit = this.standardUnits[index];
			writer.WriteElementSerializable(ref unit);
		}

		writer.WriteEndElement();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The hero goes first, then the units, so every unit's Garrison is cleared and its
			// child removed before the base dispose.
			this.SetHero(null);
			this.ClearUnits();
		}
		base.Dispose(disposing);
	}

	private void OnStandardUnitCollectionChange(CollectionChangeAction action, Unit unit)
	{
		if (this.StandardUnitCollectionChange != null)
		{
			this.StandardUnitCollectionChange(this, new CollectionChangeEventArgs(action, unit));
		}
	}

	private readonly List<Unit> standardUnits = new List<Unit>();
}
