/*
 * Lets the player edit the empire plan, or only preview it outside the plan-choice turn. It hosts
 * a PlanAreaPanel built at load and an EmpirePlanSimulator that holds the working plan. OnLoad
 * must run before Bind, because Bind subscribes to the simulator and binds the child panel that
 * OnLoad creates. On show, the plan now in force for each class is submitted to the simulator and
 * the content is refreshed. Apply is enabled only while the plan cost fits the empire-point stock;
 * applying posts one change order per plan class, and Cancel only hides the panel.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using UnityEngine;

public class EmpirePlanModalPanel : GuiPlayerControllerModalPanel
{
	public AgePrimitiveLabel PanelTitle;

	public AgeTransform ApplyButton;

	public AgeTransform CancelButton;

	public AgeTransform CloseButton;

	public AgePrimitiveLabel EmpirePointsValue;

	public AgeTransform PlanAreaContainer;

	public Transform PlanAreaPanelPrefab;

	public AgeTransform PlanEffectBreakdownContainer;

	public AgeTransform CannotEditGroup;

	/// <summary>
	/// Plan classes read in Bind from the planning agency; OnShow and OnApplyCB walk them in the
	/// same order, one entry per class.
	/// </summary>
	private StaticString[] empirePlanClasses;

	/// <summary>
	/// True outside the empire plan choice turn: the plan is then only previewed, its cost may
	/// exceed the stock, and Apply and Cancel are hidden.
	/// </summary>
	private bool simulationMode;

	private EmpirePlanSimulator empirePlanSimulator;

	private PlanAreaPanel planAreaPanel;

	public bool SimulationMode
	{
		get
		{
			return this.simulationMode;
		}
		set
		{
			this.simulationMode = value;
		}
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		DepartmentOfPlanificationAndDevelopment agency = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		this.empirePlanClasses = agency.GetEmpirePlanClasses();
		// The simulator is created in OnLoad, so calling Bind before load would find it null;
		// every queue change recomputes whether Apply is enabled.
		this.empirePlanSimulator.EmpirePlanQueueChanged += this.EmpirePlanSimulator_EmpirePlanQueueChanged;
		if (null != this.planAreaPanel)
		{
			this.planAreaPanel.Bind(this.Empire, this.empirePlanSimulator);
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		DepartmentOfTheTreasury agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		float resourceValue;
		agency.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out resourceValue, false);
		this.EmpirePointsValue.Text = GuiFormater.FormatQuantity(resourceValue, SimulationProperties.EmpirePoint, 1);
		this.planAreaPanel.RefreshContent();
		// When editing for real, an unaffordable plan is reverted: with a cost of 45 and 30
		// points, the area resets to its default and refreshes again. In simulation mode the
		// costly plan is kept.
		if (!this.simulationMode && this.planAreaPanel.EmpirePlanCost > resourceValue)
		{
			this.planAreaPanel.ResetDefaultContent();
			this.planAreaPanel.RefreshContent();
		}
		this.PanelTitle.Text = ((!this.SimulationMode) ? "%EmpirePlanEditionTitle" : "%EmpirePlanSimulationTitle");
		this.ApplyButton.Visible = !this.SimulationMode;
		this.CancelButton.Visible = !this.SimulationMode;
		this.CloseButton.Visible = this.SimulationMode;
		// An empire with no city cannot edit. This overrides the mode-based visibility set just
		// above, leaving only Close and the explanation group.
		DepartmentOfTheInterior agency2 = this.Empire.GetAgency<DepartmentOfTheInterior>();
		if (agency2.Cities.Count == 0)
		{
			this.ApplyButton.Visible = false;
			this.CancelButton.Visible = false;
			this.CloseButton.Visible = true;
			this.CannotEditGroup.Visible = true;
		}
		else
		{
			this.CannotEditGroup.Visible = false;
		}
	}

	public override void Unbind()
	{
		if (null != this.planAreaPanel)
		{
			this.planAreaPanel.Unbind();
		}
		// Unsubscribes from the same simulator instance that Bind subscribed to, so a later Bind
		// does not stack a second handler.
		this.empirePlanSimulator.EmpirePlanQueueChanged -= this.EmpirePlanSimulator_EmpirePlanQueueChanged;
		this.empirePlanClasses = null;
		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		if (null != this.planAreaPanel)
		{
			// The child plan area is hidden before the base hide runs.
			this.planAreaPanel.Hide(false);
		}
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.planAreaPanel = GuiPanel.Instanciate<PlanAreaPanel>(this.PlanAreaContainer, this.PlanAreaPanelPrefab, null);
		AgeTransform planArea = this.planAreaPanel.GetComponent<AgeTransform>();
		// The child panel's AgeTransform is given the container's width and height.
		planArea.Width = this.PlanAreaContainer.Width;
		planArea.Height = this.PlanAreaContainer.Height;
		this.planAreaPanel.Interactive = true;
		this.planAreaPanel.PlanEffectBreakdownContainer = this.PlanEffectBreakdownContainer;
		this.empirePlanSimulator = new EmpirePlanSimulator();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (!this.planAreaPanel.IsVisible)
		{
			this.planAreaPanel.Show(new object[0]);
		}
		else
		{
			this.planAreaPanel.SetupGraphics();
		}
		DepartmentOfPlanificationAndDevelopment agency = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		// The mode is set before RefreshContent, which reads it for the title, the buttons and the
		// over-cost reset.
		this.SimulationMode = !agency.IsEmpirePlanChoiceTurn;
		for (int i = 0; i < this.empirePlanClasses.Length; i++)
		{
			StaticString empirePlanClass = this.empirePlanClasses[i];
			// Seeds the simulator with the current definition for each class; the cost check and
			// Apply later read the plan back from it.
			this.empirePlanSimulator.SubmitPlan(agency.GetCurrentEmpirePlanDefinition(empirePlanClass));
		}
		this.RefreshContent();
		// Computed after the refresh, because the refresh may have reset the plan and changed its
		// cost.
		this.ApplyButton.Enable = this.CanApplyCurrentEmpirePlan();
		yield break;
	}

	protected override void OnUnload()
	{
		// The simulator and class list are cleared only when the child panel exists.
		if (this.planAreaPanel != null)
		{
			this.planAreaPanel.Unbind();
			this.planAreaPanel.Unload();
			UnityEngine.Object.Destroy(this.planAreaPanel);
			this.planAreaPanel = null;
			this.empirePlanSimulator = null;
			this.empirePlanClasses = null;
		}
		base.OnUnload();
	}

	private bool CanApplyCurrentEmpirePlan()
	{
		float resourceValue;
		DepartmentOfTheTreasury agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		// If the empire-point stock cannot be read, Apply stays disabled. Otherwise equality
		// passes: a cost of 40 with 40 points gives true.
		if (!agency.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out resourceValue, false))
		{
			return false;
		}
		return this.planAreaPanel.EmpirePlanCost <= resourceValue;
	}

	private void EmpirePlanSimulator_EmpirePlanQueueChanged(object sender, ConstructionChangeEventArgs e)
	{
		this.ApplyButton.Enable = this.CanApplyCurrentEmpirePlan();
	}

	private void OnApplyCB(GameObject obj)
	{
		// The cost check is repeated at click time, so a click while the plan is unaffordable
		// posts nothing.
		if (!this.CanApplyCurrentEmpirePlan())
		{
			return;
		}
		for (int i = 0; i < this.empirePlanClasses.Length; i++)
		{
			StaticString empirePlanClass = this.empirePlanClasses[i];
			EmpirePlanDefinition currentEmpirePlanDefinition = this.empirePlanSimulator.GetCurrentEmpirePlanDefinition(empirePlanClass);
			// Each order carries the class and level the simulator holds for that class, posted
			// for every class whether or not it changed.
			OrderChangeEmpirePlan order = new OrderChangeEmpirePlan(this.Empire.Index, currentEmpirePlanDefinition.EmpirePlanClass, currentEmpirePlanDefinition.EmpirePlanLevel);
			this.PlayerController.PostOrder(order);
		}
		this.Hide(false);
	}

	private void OnCancelCB(GameObject obj)
	{
		this.Hide(false);
	}
}
