/*
 * The banner of the active empire: its name tinted with its colour and its money stock with the net
 * income per turn. Show takes the display mode (Full shows the money line, any other mode only the
 * name). The treasury's resource changes refresh the banner while it is visible.
 */
using System;
using System.Collections;
using Cyrotor;

/// <summary>
/// Banner of the active empire shown over the world and the game screens.
/// </summary>
public class EmpireBannerPanel : GuiPlayerControllerPanel
{
	public static readonly string Full = "Full";

	public AgePrimitiveLabel EmpireName;
	public AgePrimitiveImage EmpireColor;
	public AgeTransform MoneyGroup;
	public AgePrimitiveLabel MoneyValue;

	private DepartmentOfTheTreasury departmentOfTheTreasury;
	private string mode;

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		if (this.departmentOfTheTreasury != null)
		{
			this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
		}
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	public override void Unbind()
	{
		if (this.departmentOfTheTreasury != null)
		{
			this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
			this.departmentOfTheTreasury = null;
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (base.Empire == null)
		{
			return;
		}
		this.EmpireName.Text = base.Empire.LocalizedName;
		this.EmpireColor.TintColor = base.Empire.Color;
		this.MoneyGroup.Visible = (this.mode == EmpireBannerPanel.Full && this.departmentOfTheTreasury != null);
		if (this.MoneyGroup.Visible)
		{
			float stock;
			float net;
			this.departmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out stock, true);
			this.departmentOfTheTreasury.TryGetNetResourceValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out net, true);
			this.MoneyValue.Text = string.Format("{0:0} ({1:+0;-0;0})", stock, net);
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.mode = ((parameters.Length > 0) ? (parameters[0] as string) : null) ?? EmpireBannerPanel.Full;
		this.RefreshContent();
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}
}
