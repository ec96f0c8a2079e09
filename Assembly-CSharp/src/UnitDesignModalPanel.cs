/*
 * The unit design editor: the unit inspection panel plus the design's name panel. Apply posts the
 * order that creates the design (CreateMode) or edits it; it is enabled while the design was
 * altered and its name is valid (the name panel reports through SetNameValid and
 * OnChangeDesignName).
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Modal panel where the player creates or edits a unit design.
/// </summary>
public class UnitDesignModalPanel : UnitInspectionModalPanel
{
	public UnitInfoPanel UnitInfoPanel;

	private bool nameValid = true;

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.UnitInfoPanel.Bind(this, empire);
	}

	public override void Unbind()
	{
		this.UnitInfoPanel.Unbind();
		base.Unbind();
	}

	public void SetNameValid(bool valid)
	{
		this.nameValid = valid;
		this.RefreshApplyButton();
	}

	public void OnChangeDesignName()
	{
		this.DesignAltered = true;
		this.RefreshApplyButton();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.RefreshApplyButton();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (base.EditableUnitDesign != null)
		{
			this.UnitInfoPanel.Show(new object[] { base.EditableUnitDesign });
		}
		this.RefreshApplyButton();
	}

	protected override IEnumerator OnHide(bool instant = false)
	{
		this.UnitInfoPanel.Hide(false);
		yield return base.OnHide(instant);
	}

	private void RefreshApplyButton()
	{
		this.ApplyButton.Enable = (!this.readOnly && this.nameValid && (this.DesignAltered || this.CreateMode));
	}

	private void OnApplyCB(GameObject obj)
	{
		if (this.CreateMode)
		{
			base.PlayerController.PostOrder(new OrderCreateUnitDesign(base.Empire.Index, base.EditableUnitDesign));
		}
		else
		{
			base.PlayerController.PostOrder(new OrderEditUnitDesign(base.Empire.Index, base.EditableUnitDesign));
		}
		this.DesignAltered = false;
		base.Hide(false);
	}
}
