/*
 * Shows a read-only view of the empire plan, a simulate or edit button depending on the turn, and
 * the turns left until the next plan choice. Bind passes the empire and its planning department to
 * a plan-area child panel created in OnLoad. OnShow shows or redraws that child, then refreshes.
 * The turn that gates the buttons is read from the registry at game load, so OnLoadGame must run
 * before RefreshContent.
 */
using System;
using UnityEngine;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class EmpirePlanPanel : GuiPanel
{
	public Empire Empire { get; private set; }

	public void Bind(Empire empire)
	{
		// Rebinding unbinds the previous empire first, so the child panel never holds two
		// bindings.
		if (this.Empire != null)
		{
			this.Unbind();
		}
		this.Empire = empire;
		this.planAreaPanel.Bind(this.Empire, this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>());
	}
    
	public void Unbind()
	{
		if (this.Empire != null)
		{
			this.planAreaPanel.Unbind();
			this.Empire = null;
		}
	}

	public override void RefreshContent()
	{
		if (this.planAreaPanel == null)
		{
			return;
		}
		this.planAreaPanel.RefreshContent();
		DepartmentOfPlanificationAndDevelopment agency = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		int turn = Services.GetService<IEndTurnService>().Turn;
		// With an EmpirePlanPeriod of 10, both buttons stay hidden on turns 0 to 8 and appear from
		// turn 9; if the registry value does not parse, initialPlanTurn stays 0 and this branch is
		// never taken for non-negative turns.
		if (turn < this.initialPlanTurn - 1)
		{
			this.SimulateButton.AgeTransform.Visible = false;
			this.EditButton.AgeTransform.Visible = false;
		}
		else
		{
			// At most one of the two buttons is shown: Edit on a plan-choice turn, Simulate
			// otherwise.
			this.SimulateButton.AgeTransform.Visible = !agency.IsEmpirePlanChoiceTurn;
			this.EditButton.AgeTransform.Visible = agency.IsEmpirePlanChoiceTurn;
		}
		if (agency.IsEmpirePlanChoiceTurn)
		{
			this.EmpirePlanChoiceTitle.Text = "%PlanAvailableTitle";
			this.EmpirePlanChoiceTitle.AgeTransform.AgeTooltip.Content = "%PlanAvailableDescription";
			this.EmpirePlanChoiceRemainingTurnValue.AgeTransform.Visible = false;
			this.EmpirePlanChoiceTurnSymbol.AgeTransform.Visible = false;
		}
		else
		{
			this.EmpirePlanChoiceTitle.Text = "%NextPlanTitle";
			this.EmpirePlanChoiceTitle.AgeTransform.AgeTooltip.Content = "%NextPlanDescription";
			this.EmpirePlanChoiceRemainingTurnValue.AgeTransform.Visible = true;
			this.EmpirePlanChoiceTurnSymbol.AgeTransform.Visible = true;
			this.EmpirePlanChoiceRemainingTurnValue.Text = agency.EmpirePlanChoiceRemainingTurn.ToString();
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		if (this.planAreaPanel != null)
		{
			// The child is hidden, not instantly, before this panel hides.
			this.planAreaPanel.Hide(false);
		}
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.planAreaPanel = GuiPanel.Instanciate<PlanAreaPanel>(this.PlanAreaContainer, this.PlanAreaPanelPrefab, null);
		AgeTransform planAreaTransform = this.planAreaPanel.GetComponent<AgeTransform>();
		planAreaTransform.Width = this.PlanAreaContainer.Width;
		planAreaTransform.Height = this.PlanAreaContainer.Height;
		// The child gets no interaction and no effect breakdown, so it only displays the plan.
		this.planAreaPanel.Interactive = false;
		this.planAreaPanel.PlanEffectBreakdownContainer = null;
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.initialPlanTurn = 0;
		string empirePlanPeriodString = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue("Gameplay/Agencies/DepartmentOfPlanificationAndDevelopment/EmpirePlanPeriod");
		int planPeriod;
		if(int.TryParse(empirePlanPeriodString, out planPeriod))
		{ 
			this.initialPlanTurn = planPeriod;
		}

		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// An already visible child only redraws its graphics instead of being shown again.
		if (!this.planAreaPanel.IsVisible)
		{
			this.planAreaPanel.Show(new object[0]);
		}
		else
		{
			this.planAreaPanel.SetupGraphics();
		}
		this.RefreshContent();
		yield break;
	}

	protected override void OnUnload()
	{
		if (this.planAreaPanel != null)
		{
			// The child is unloaded before its component is destroyed and the reference cleared.
			this.planAreaPanel.Unload();
			UnityEngine.Object.Destroy(this.planAreaPanel);
			this.planAreaPanel = null;
		}
		base.OnUnload();
	}

	private void OnSimulateCB(GameObject obj)
	{
        GuiService.Show(typeof(EmpirePlanModalPanel), new object[0]);
	}

	public AgeControlButton SimulateButton;

	public AgeControlButton EditButton;

	public AgePrimitiveLabel EmpirePlanChoiceTitle;

	public AgePrimitiveImage EmpirePlanChoiceTurnSymbol;

	public AgePrimitiveLabel EmpirePlanChoiceRemainingTurnValue;

	public AgeTransform PlanAreaContainer;

	public Transform PlanAreaPanelPrefab;

	private PlanAreaPanel planAreaPanel;

    private int initialPlanTurn;
}
