/*
 * The diplomacy screen: one ambassador slot per other major empire, drawn from the active empire's
 * diplomatic relation with it, named by its tooltip. A relation state change refreshes the slots; a slot
 * click opens the negotiation screen (AmbassadorGuiSlot does that itself).
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Screen listing the rival empires and the active empire's relation with each.
/// </summary>
public class GameDiplomacyScreen : GuiPlayerControllerScreen
{
	public AgeTransform AmbassadorsTable;
	public UnityEngine.Transform AmbassadorSlotPrefab;

	private DepartmentOfForeignAffairs departmentOfForeignAffairs;
	private List<Empire> otherEmpires = new List<Empire>();

	public GameDiplomacyScreen()
	{
		this.EnableCaptureBackgroundOnShow = true;
		this.EnableMenuAudioLayer = true;
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		this.departmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
		this.otherEmpires.Clear();
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		foreach (Empire other in game.Empires)
		{
			if (other is MajorEmpire && other != empire)
			{
				this.otherEmpires.Add(other);
			}
		}
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	public override void Unbind()
	{
		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			this.departmentOfForeignAffairs = null;
		}
		this.otherEmpires.Clear();
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.departmentOfForeignAffairs == null)
		{
			return;
		}
		this.AmbassadorsTable.ReserveChildren(this.otherEmpires.Count, this.AmbassadorSlotPrefab, "Ambassador");
		this.AmbassadorsTable.RefreshChildrenIList<Empire>(this.otherEmpires, this.RefreshAmbassadorSlot, true, true);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Diplomacy);
		base.GuiService.Show(typeof(EmpireBannerPanel), new object[] { EmpireBannerPanel.Full });
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		base.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Diplomacy);
		yield return base.OnHide(instant);
	}

	private void RefreshAmbassadorSlot(AgeTransform tableItem, Empire otherEmpire, int index)
	{
		DiplomaticRelation relation = this.departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
		tableItem.GetComponent<AmbassadorGuiSlot>().RefreshContent(base.Empire, otherEmpire, relation, 1f);
		// Hovering the ambassador names its empire.
		tableItem.AgeTooltip.Class = "Simple";
		tableItem.AgeTooltip.Content = otherEmpire.LocalizedName;
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}
}
