/*
 * One row of the army list: name, unit count over the slots and hero name of one army. Selecting
 * it stores the army in CurrentArmy and sends OnToggleArmyLine to the client; a double click sends
 * OnDoubleClickArmyLine.
 */
using UnityEngine;

/// <summary>
/// Row of the army list, bound to one army.
/// </summary>
public class ArmyLine : MonoBehaviour
{
	/// <summary>
	/// The army of the line selected last, read by the selection client.
	/// </summary>
	public static Army CurrentArmy;

	public AgePrimitiveLabel ArmyName;
	public AgePrimitiveLabel UnitsValue;
	public AgePrimitiveLabel HeroName;
	public AgeControlToggle SelectionToggle;

	private GameObject client;

	public Army Army { get; private set; }

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public void Bind(Army army, GameObject client)
	{
		this.Army = army;
		this.client = client;
	}

	public void Unbind()
	{
		this.Army = null;
		this.client = null;
	}

	public void RefreshContent()
	{
		this.ArmyName.Text = this.Army.LocalizedName;
		this.UnitsValue.Text = string.Format("{0}/{1}", this.Army.StandardUnits.Count, this.Army.MaximumUnitSlot);
		this.HeroName.Text = (this.Army.Hero != null) ? this.Army.Hero.UnitDesign.LocalizedName : string.Empty;
		this.AgeTransform.Enable = true;
	}

	public void DisableIfNoSlotLeft()
	{
		if (this.Army.StandardUnits.Count >= this.Army.MaximumUnitSlot)
		{
			this.AgeTransform.Enable = false;
		}
	}

	public void DisableIfLockedHeroAssigned()
	{
		if (this.Army.Hero != null && DepartmentOfEducation.LockedRemainingTurns(this.Army.Hero) > 0)
		{
			this.AgeTransform.Enable = false;
		}
	}

	public void DisableIfInEncounter()
	{
		if (this.Army.IsInEncounter)
		{
			this.AgeTransform.Enable = false;
		}
	}

	private void OnSwitchLineCB(GameObject obj)
	{
		ArmyLine.CurrentArmy = this.Army;
		if (this.client != null)
		{
			this.client.SendMessage("OnToggleArmyLine");
		}
	}

	private void OnDoubleClickLineCB(GameObject obj)
	{
		ArmyLine.CurrentArmy = this.Army;
		if (this.client != null)
		{
			this.client.SendMessage("OnDoubleClickArmyLine");
		}
	}
}
