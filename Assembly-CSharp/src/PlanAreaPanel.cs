/*
 * Draws an empire plan as a radial chart, with one spoke per plan class, one ring per plan level
 * and a histogram whose vertex on each spoke sits at that class's chosen level. Bind supplies the
 * empire and a plan provider. Showing the panel runs SetupGraphics, which lays out rings, spokes,
 * sliders and per-level costs, and then RefreshContent, which moves each slider to the provider's
 * current plan and totals the Empire Point cost. Dragging a slider or clicking a spoke previews a
 * level, capped at the class's available level. Releasing the slider submits that level to the
 * provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using UnityEngine;




/// <summary>
/// Bind must run before the panel is shown, because SetupGraphics reads the plan department taken
/// from the bound empire.
/// </summary>
public class PlanAreaPanel : GuiPanel
{
	/// <summary>
	/// Set by Bind and cleared by Unbind; a non-null value tells Bind that an earlier binding must
	/// be undone first.
	/// </summary>
	public Empire Empire { get; private set; }

	public float CenterDiskRadius = 0.2f;

	/// <summary>
	/// Radius of the innermost ring, which is level 0; the other rings are spaced evenly from here
	/// out to 1.
	/// </summary>
	public float FirstRadius = 0.3f;

	public AgeTransform CategoriesContainer;

	public AgeTransform CirclesContainer;

	public AgePrimitiveSector CenterDiskBackground;

	public AgePrimitiveArc CenterDiskCircle;

	public AgePrimitiveImage Background;

	public AgePrimitiveLabel EmpirePointsSymbol;

	public AgePrimitiveLabel EmpirePointsValue;

	public AgeTransform LinesContainer;

	public Transform PlanCategoryPrefab;

	public Transform PlanCirclePrefab;

	public AgeTransform PlanEffectBreakdownContainer;

	public Transform PlanEffectBreakdownPrefab;

	public AgePrimitiveHistogramRadial PlanHistogram;

	public Transform PlanLinePrefab;

	public Transform PlanSliderDisabledPrefab;

	public Transform PlanSliderPrefab;

	public Transform PlanSliderLinePrefab;

	public AgeTransform SlidersContainer;

	public AgeTransform SliderLinesContainer;

	/// <summary>
	/// SetupGraphics reads this to pick the slider prefab and to decide whether click lines are
	/// built, so set it before the panel is laid out.
	/// </summary>
	public bool Interactive { get; set; }

	public float EmpirePlanCost { get; private set; }

	private float angleIncrement;

	/// <summary>
	/// Nothing in this class assigns this field, so it keeps its default of 0 and the first spoke
	/// points up.
	/// </summary>
	private float startAngle;

	private List<EffectDescription> effectDescriptions;

	private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private IEmpirePlanProvider empirePlanProvider;

	/// <summary>
	/// Class and level of the last drag that forced a breakdown mapper. The level starts at -1, so
	/// the first drag always counts as a change.
	/// </summary>
	private StaticString lastEmpirePlanClassDrag;

	private int lastEmpirePlanLevelDrag;

	private float maxRadius;

	private float minRadius;

	private int numberOfEmpirePlanClasses;

	/// <summary>
	/// Number of levels per class, which is the deepest ComputePlanDepth plus one; level indices
	/// run from 0 to planDepth - 1.
	/// </summary>
	private int planDepth;

	private float radiusIncrement;

	private List<StaticString> empirePlanClasses;

	private List<PlanEffectBreakdownMapper> planEffectMappers;

	private List<float> histogramValues;

	private List<float> radiusList;

	private List<float> angleList;

	/// <summary>
	/// Empire Point cost for each level index, taken from the first plan class only;
	/// ComputePlanCost prices every slider from this list.
	/// </summary>
	private List<float> rankCosts;

	/// <summary>
	/// Kept in class order; SetCurrentEmpirePlanDefinition treats slider i as belonging to
	/// empirePlanClasses[i].
	/// </summary>
	private List<AgeControlSliderRadial> sliders;

	private List<AgeControlSliderLineRadial> sliderLines;

	private List<string> categories;

	private Color planCostColor;

	private Color planCostToExpensiveColor;

	public PlanAreaPanel()
	{
		this.effectDescriptions = new List<EffectDescription>();
		this.lastEmpirePlanClassDrag = StaticString.Empty;
		this.lastEmpirePlanLevelDrag = -1;
		this.planCostColor = Color.white;
		this.planCostToExpensiveColor = Color.red;
	}

	/// <summary>
	/// Subscribing to queue changes lets the chart follow submitted plans. If the provider is null
	/// it is stored without a subscription, and RefreshContent then returns at once.
	/// </summary>
	public void Bind(Empire empire, IEmpirePlanProvider empirePlanProvider)
	{
		if (this.Empire != null)
		{
			this.Unbind();
		}
		this.empirePlanProvider = empirePlanProvider;
		if (this.empirePlanProvider != null)
		{
			this.empirePlanProvider.EmpirePlanQueueChanged += this.EmpirePlanProvider_EmpirePlanQueueChanged;
		}
		this.Empire = empire;
		this.departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.departmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
	}

	/// <summary>
	/// Waits the given number of seconds and then hides the panel; it only does anything when
	/// started as a Unity coroutine.
	/// </summary>
	public IEnumerator DeferredHide(float duration)
	{
		yield return new WaitForSeconds(duration);
		this.Hide(true);
		yield break;
	}

	/// <summary>
	/// Lays the chart out first if no classes are loaded yet. Each slider then moves to the
	/// provider's current definition; a class for which the provider returns null keeps its slider
	/// where it is. The breakdown mappers are reset from the provider last.
	/// </summary>
	public override void RefreshContent()
	{
		if (this.empirePlanProvider == null)
		{
			return;
		}
		if (this.empirePlanClasses.Count == 0)
		{
			this.SetupGraphics();
		}
		this.ComputePlanCost();
		if (this.empirePlanClasses != null)
		{
			foreach (StaticString planClass in this.empirePlanClasses)
			{
				EmpirePlanDefinition currentEmpirePlanDefinition = this.empirePlanProvider.GetCurrentEmpirePlanDefinition(planClass);
				this.SetCurrentEmpirePlanDefinition(currentEmpirePlanDefinition, false);
			}
		}
		if (this.planEffectMappers != null)
		{
			for (int i = 0; i < this.planEffectMappers.Count; i++)
			{
				this.planEffectMappers[i].ResetLevel(this.empirePlanProvider, false);
			}
		}
	}

	/// <summary>
	/// Submits the level-0 definition of every class. The method itself does not touch the sliders.
	/// </summary>
	public void ResetDefaultContent()
	{
		if (this.empirePlanClasses != null)
		{
			foreach (StaticString planClass in this.empirePlanClasses)
			{
				EmpirePlanDefinition empirePlanDefinition = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinition(planClass, 0);
				this.empirePlanProvider.SubmitPlan(empirePlanDefinition);
			}
		}
	}

	/// <summary>
	/// Example: FirstRadius 0.3 with a deepest plan depth of 3 gives planDepth 4 and an increment
	/// of 0.7 / 3 ≈ 0.233, so the rings sit at 0.3, 0.533, 0.767 and 1.0. Four classes put the
	/// spokes 90 degrees apart.
	/// </summary>
	public void SetupGraphics()
	{
		this.CenterDiskBackground.MaxRadius = this.CenterDiskRadius;
		this.CenterDiskCircle.Radius = this.CenterDiskRadius;
		this.empirePlanClasses.Clear();
		this.empirePlanClasses.AddRange(this.departmentOfPlanificationAndDevelopment.GetEmpirePlanClasses());
		// Starting at -1 makes planDepth 0 when there are no classes, and otherwise the deepest
		// depth plus one.
		this.planDepth = -1;
		this.numberOfEmpirePlanClasses = ((this.empirePlanClasses != null) ? this.empirePlanClasses.Count : 0);
		if (this.empirePlanClasses != null)
		{
			foreach (StaticString planClass in this.empirePlanClasses)
			{
				this.planDepth = Mathf.Max(this.planDepth, this.departmentOfPlanificationAndDevelopment.ComputePlanDepth(planClass));
			}
		}
		this.planDepth++;
		this.minRadius = this.FirstRadius;
		this.maxRadius = 1f;
		this.radiusIncrement = (this.maxRadius - this.minRadius) / (this.planDepth - 1);
		this.angleIncrement = 360f / this.numberOfEmpirePlanClasses;
		this.PlanHistogram.StartAngle = this.startAngle;
		this.EmpirePointsSymbol.Text = base.GuiService.FormatSymbol(SimulationProperties.EmpirePoint);
		this.radiusList.Clear();
		for (int i = 0; i < this.planDepth; i++)
		{
			this.radiusList.Add(this.minRadius + this.radiusIncrement * i);
		}
		this.CirclesContainer.ReserveChildren(this.planDepth, this.PlanCirclePrefab, "Item");
		this.CirclesContainer.RefreshChildrenIList(this.radiusList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanCircle), true, false);
		this.angleList.Clear();
		for (int j = 0; j < this.numberOfEmpirePlanClasses; j++)
		{
			this.angleList.Add(this.startAngle + this.angleIncrement * j);
		}
		this.LinesContainer.ReserveChildren(this.numberOfEmpirePlanClasses, this.PlanLinePrefab, "Item");
		this.LinesContainer.RefreshChildrenIList(this.angleList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanLine), true, false);
		// Category icons are laid out only when there is no effect breakdown container, and their
		// four names are fixed here.
		if (this.PlanEffectBreakdownContainer == null)
		{
			this.categories.Clear();
			this.categories.Add("EmpirePlanMilitary");
			this.categories.Add("EmpirePlanKnowledge");
			this.categories.Add("EmpirePlanForeignAffairs");
			this.categories.Add("EmpirePlanEconomy");
			this.CategoriesContainer.ReserveChildren(this.numberOfEmpirePlanClasses, this.PlanCategoryPrefab, "Item");
			this.CategoriesContainer.RefreshChildrenIList(this.categories, new AgeTransform.RefreshTableItem<string>(this.SetupPlanCategory), true, false);
		}
		this.SlidersContainer.Width = base.AgeTransform.Width;
		this.SlidersContainer.Height = base.AgeTransform.Height;
		this.sliders.Clear();
		// One child per class keeps child i aligned with class i. ComputePlanCost and Reset depend
		// on this when they read SlidersContainer.GetChildren()[i].
		this.SlidersContainer.ReserveChildren(this.numberOfEmpirePlanClasses, (!this.Interactive) ? this.PlanSliderDisabledPrefab : this.PlanSliderPrefab, "Item");
		this.SlidersContainer.RefreshChildrenIList(this.angleList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanSlider), true, false);
		// Click lines exist only on an interactive panel.
		if (this.Interactive)
		{
			this.sliderLines.Clear();
			this.SliderLinesContainer.ReserveChildren(this.numberOfEmpirePlanClasses, this.PlanSliderLinePrefab, "Item");
			this.SliderLinesContainer.RefreshChildrenIList(this.angleList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanSliderLine), true, false);
		}
		if (this.PlanEffectBreakdownContainer != null)
		{
			this.PlanEffectBreakdownContainer.Width = base.AgeTransform.Width;
			this.PlanEffectBreakdownContainer.Height = base.AgeTransform.Height;
			this.planEffectMappers.Clear();
			this.PlanEffectBreakdownContainer.ReserveChildren(this.numberOfEmpirePlanClasses, this.PlanEffectBreakdownPrefab, "Item");
			this.PlanEffectBreakdownContainer.RefreshChildrenIList(this.angleList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanEffectBreakdown), true, false);
		}
		this.histogramValues.Clear();
		for (int k = 0; k < this.numberOfEmpirePlanClasses; k++)
		{
			this.histogramValues.Add(this.minRadius);
		}
		this.PlanHistogram.Values = this.histogramValues.ToArray();
		// Costs are read from the first class and reused for all classes, matched by level index.
		StaticString x = (this.empirePlanClasses != null && this.empirePlanClasses.Count > 0) ? this.empirePlanClasses[0] : StaticString.Empty;
		this.rankCosts.Clear();
		if (!StaticString.IsNullOrEmpty(x))
		{
			for (int l = 0; l < this.planDepth; l++)
			{
				EmpirePlanDefinition empirePlanDefinition = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinition(x, l);
				// A level with no definition adds no entry, so the levels after it move down to
				// lower indices in rankCosts.
				if (empirePlanDefinition != null)
				{
					float empirePointCost = 0f;
					if (empirePlanDefinition.Costs != null)
					{
						// Only the Empire Point cost counts. A definition with no cost array, or
						// with no Empire Point entry, is priced at 0 for that level.
						IConstructionCost constructionCost = Array.Find<IConstructionCost>(empirePlanDefinition.Costs, (IConstructionCost cost) => cost.ResourceName == DepartmentOfTheTreasury.Resources.EmpirePoint);
						if (constructionCost != null)
						{
							// The bonus-adjusted cost depends on the empire's current modifiers.
							// This list is rebuilt only when SetupGraphics runs again.
							empirePointCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.Empire.SimulationObject, empirePlanDefinition, constructionCost);
						}
					}
					this.rankCosts.Add(empirePointCost);
				}
			}
		}
	}

	public void Unbind()
	{
		if (this.Empire != null)
		{
			this.departmentOfTheTreasury = null;
			this.departmentOfPlanificationAndDevelopment = null;
			this.Empire = null;
		}
		if (this.empirePlanProvider != null)
		{
			this.empirePlanProvider.EmpirePlanQueueChanged -= this.EmpirePlanProvider_EmpirePlanQueueChanged;
			this.empirePlanProvider = null;
		}
	}

	/// <summary>
	/// Creates the working lists each time the panel loads; OnUnload sets them to null, and
	/// OnUnloadGame only empties them.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.empirePlanClasses = new List<StaticString>();
		this.planEffectMappers = new List<PlanEffectBreakdownMapper>();
		this.histogramValues = new List<float>();
		this.radiusList = new List<float>();
		this.angleList = new List<float>();
		this.rankCosts = new List<float>();
		this.sliders = new List<AgeControlSliderRadial>();
		this.sliderLines = new List<AgeControlSliderLineRadial>();
		this.categories = new List<string>();
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.Background.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Backdrop/MinistryPlanBackground", false);
		yield break;
	}

	/// <summary>
	/// The layout is rebuilt on every show, so changes to classes, depth or costs are picked up
	/// before RefreshContent runs.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.SetupGraphics();
		this.RefreshContent();
		yield break;
	}

	protected override void OnUnload()
	{
		this.empirePlanClasses = null;
		this.planEffectMappers = null;
		this.histogramValues = null;
		this.radiusList = null;
		this.angleList = null;
		this.rankCosts = null;
		this.sliderLines = null;
		this.sliders = null;
		this.categories = null;
		base.OnUnload();
	}

	/// <summary>
	/// Unbinds first, then destroys the generated children so the next SetupGraphics reserves fresh
	/// ones. It also releases the background texture loaded in OnLoadGame.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.Unbind();
		this.empirePlanClasses.Clear();
		this.planEffectMappers.Clear();
		this.histogramValues.Clear();
		this.radiusList.Clear();
		this.angleList.Clear();
		this.rankCosts.Clear();
		this.sliders.Clear();
		this.sliderLines.Clear();
		this.categories.Clear();
		this.CirclesContainer.DestroyAllChildren();
		this.LinesContainer.DestroyAllChildren();
		this.CategoriesContainer.DestroyAllChildren();
		this.SlidersContainer.DestroyAllChildren();
		if (this.PlanEffectBreakdownContainer != null)
		{
			this.PlanEffectBreakdownContainer.DestroyAllChildren();
		}
		this.effectDescriptions.Clear();
		AgeManager.Instance.ReleaseDynamicTexture(this.Background.Image.name);
		this.Background.Image = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Parses the definition's effects into the list, then recurses depth-first through its
	/// unlocks, so an unlocked plan's effects follow its parent's. A null definition, including a
	/// null entry in the unlock array, throws.
	/// </summary>
	private static void AddEmpirePlanDescriptor(EmpirePlanDefinition empirePlanDefinition, ref List<EffectDescription> effectDescriptions)
	{
		if (empirePlanDefinition == null)
		{
			throw new ArgumentNullException("empirePlanDefinition");
		}
		IGuiService guiService = Services.GetService<IGuiService>();
		guiService.GuiSimulationParser.ParseSimulationDescriptor(empirePlanDefinition, effectDescriptions, null);
		EmpirePlanDefinition[] empirePlanDefinitionUnlocks = empirePlanDefinition.EmpirePlanDefinitionUnlocks;
		if (empirePlanDefinitionUnlocks == null)
		{
			return;
		}
		foreach (EmpirePlanDefinition unlockedDefinition in empirePlanDefinitionUnlocks)
		{
			PlanAreaPanel.AddEmpirePlanDescriptor(unlockedDefinition, ref effectDescriptions);
		}
	}

	/// <summary>
	/// Example: rankCosts [0, 5, 15, 30] with sliders at levels 1, 2, 0 and 3 totals 50. If the
	/// empire holds 40 Empire Points the total is tinted red; otherwise it is white.
	/// </summary>
	private void ComputePlanCost()
	{
		float totalCost = 0f;
		for (int i = 0; i < this.numberOfEmpirePlanClasses; i++)
		{
			int index = Mathf.RoundToInt(this.SlidersContainer.GetChildren()[i].GetComponent<AgeControlSliderRadial>().CurrentValue);
			totalCost += this.rankCosts[index];
		}
		this.EmpirePointsValue.Text = totalCost.ToString();
		float currentValue;
		this.departmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out currentValue, false);
		float empirePointStock = currentValue;
		this.EmpirePointsValue.TintColor = ((totalCost > empirePointStock) ? this.planCostToExpensiveColor : this.planCostColor);
		this.EmpirePlanCost = totalCost;
	}

	/// <summary>
	/// Example with rings from 0.3 to 1 and four levels: the click line spans radii 0.25 to 1.05,
	/// so a click at 0.65 maps to 0.4 / 0.8 × 3 = 1.5.
	/// </summary>
	private void OnClickSliderLineCB(GameObject obj)
	{
		AgeControlSliderLineRadial sliderLine = obj.GetComponent<AgeControlSliderLineRadial>();
		int index = int.Parse(sliderLine.OnLineClickData);
		StaticString planClass = this.empirePlanClasses[index];
		int empirePlanAvailableLevel = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanAvailableLevel(planClass);
		AgeControlSliderRadial sl = this.sliders[index];
		sl.CurrentValue = sl.MinValue + (sliderLine.ClickedRadius - sliderLine.MinRadius) / (sliderLine.MaxRadius - sliderLine.MinRadius) * (sl.MaxValue - sl.MinValue);
		// Passing through the drag handler applies the level cap, the histogram, the labels and
		// the total. Nothing is submitted here.
		this.OnDragSliderCB(sl.gameObject);
	}

	private void OnDragSliderCB(GameObject obj)
	{
		AgeControlSliderRadial slider = obj.GetComponent<AgeControlSliderRadial>();
		// SetupPlanSlider stored the index as text; it selects the class, the histogram vertex and
		// the breakdown mapper.
		int index = int.Parse(slider.OnDragData);
		StaticString planClass = this.empirePlanClasses[index];
		int empirePlanAvailableLevel = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanAvailableLevel(planClass);
		// Caps the slider at the highest level the empire can use, so a locked level can't be
		// previewed.
		if (slider.CurrentValue > empirePlanAvailableLevel)
		{
			slider.CurrentValue = empirePlanAvailableLevel;
		}
		// Example with radii 0.3 to 1 and values 0 to 3: level 2 gives 0.3 + 0.7 × 2/3 ≈ 0.767,
		// which is the third ring.
		this.histogramValues[index] = slider.MinRadius + (slider.MaxRadius - slider.MinRadius) * ((slider.CurrentValue - slider.MinValue) / (slider.MaxValue - slider.MinValue));
		this.PlanHistogram.Values = this.histogramValues.ToArray();
		for (int i = 0; i < slider.AgeTransform.GetChildren().Count; i++)
		{
			// Each child that has an OnApplyText receiver shows the selected level's cost;
			// children without one are skipped.
			slider.AgeTransform.GetChildren()[i].SendMessage("OnApplyText", this.rankCosts[Mathf.RoundToInt(slider.CurrentValue)].ToString(), SendMessageOptions.DontRequireReceiver);
		}
		this.ComputePlanCost();
		int level = Mathf.RoundToInt(slider.CurrentValue);
		// The same level can arrive from many drag events; only a change of class or level forces
		// the breakdown mapper.
		if (this.lastEmpirePlanClassDrag != planClass || this.lastEmpirePlanLevelDrag != level)
		{
			this.lastEmpirePlanClassDrag = planClass;
			this.lastEmpirePlanLevelDrag = level;
			if (this.planEffectMappers != null && index < this.planEffectMappers.Count)
			{
				this.planEffectMappers[index].ForceCurrentLevel(level);
			}
		}
	}

	private void OnOrderResponse(object sender, TicketRaisedEventArgs e)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// A release is the only place in this class where a dragged level is submitted. The capped,
	/// rounded level's definition goes to the provider.
	/// </summary>
	private void OnReleaseSliderCB(GameObject obj)
	{
		AgeControlSliderRadial slider = obj.GetComponent<AgeControlSliderRadial>();
		int index = int.Parse(slider.OnDragData);
		StaticString empirePlanClass = this.empirePlanClasses[index];
		int empirePlanAvailableLevel = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanAvailableLevel(empirePlanClass);
		if (slider.CurrentValue > empirePlanAvailableLevel)
		{
			slider.CurrentValue = empirePlanAvailableLevel;
		}
		int level = Mathf.RoundToInt(slider.CurrentValue);
		for (int i = 0; i < slider.AgeTransform.GetChildren().Count; i++)
		{
			slider.AgeTransform.GetChildren()[i].SendMessage("OnApplyText", this.rankCosts[Mathf.RoundToInt(slider.CurrentValue)].ToString(), SendMessageOptions.DontRequireReceiver);
		}
		EmpirePlanDefinition empirePlanDefinition = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinition(empirePlanClass, level);
		this.empirePlanProvider.SubmitPlan(empirePlanDefinition);
	}

	/// <summary>
	/// RefreshContent then restores the provider's level for each class that has a current
	/// definition, so only classes without one stay at zero.
	/// </summary>
	private void Reset()
	{
		for (int i = 0; i < this.numberOfEmpirePlanClasses; i++)
		{
			this.histogramValues[i] = this.minRadius;
			this.SlidersContainer.GetChildren()[i].GetComponent<AgeControlSliderRadial>().CurrentValue = 0f;
		}
		this.RefreshContent();
	}

	/// <summary>
	/// Sets the class's slider to the definition's level, or to 0 when forceToZero is true, then
	/// updates its histogram vertex, cost label and the total. It does nothing if the definition is
	/// null or no slider matches its class.
	/// </summary>
	private void SetCurrentEmpirePlanDefinition(EmpirePlanDefinition currentEmpirePlanDefinition, bool forceToZero = false)
	{
		if (currentEmpirePlanDefinition == null)
		{
			return;
		}
		if (this.empirePlanClasses == null)
		{
			return;
		}
		AgeControlSliderRadial ageControlSliderRadial = null;
		// If a class were listed twice, the last match would win.
		for (int i = 0; i < this.sliders.Count; i++)
		{
			if (!(this.empirePlanClasses[i] != currentEmpirePlanDefinition.EmpirePlanClass))
			{
				ageControlSliderRadial = this.sliders[i];
			}
		}
		if (ageControlSliderRadial == null)
		{
			return;
		}
		int index = int.Parse(ageControlSliderRadial.OnDragData);
		ageControlSliderRadial.CurrentValue = (!forceToZero) ? currentEmpirePlanDefinition.EmpirePlanLevel : 0;
		this.histogramValues[index] = ageControlSliderRadial.MinRadius + (ageControlSliderRadial.MaxRadius - ageControlSliderRadial.MinRadius) * ((ageControlSliderRadial.CurrentValue - ageControlSliderRadial.MinValue) / (ageControlSliderRadial.MaxValue - ageControlSliderRadial.MinValue));
		this.PlanHistogram.Values = this.histogramValues.ToArray();
		for (int j = 0; j < ageControlSliderRadial.AgeTransform.GetChildren().Count; j++)
		{
			ageControlSliderRadial.AgeTransform.GetChildren()[j].SendMessage("OnApplyText", this.rankCosts[Mathf.RoundToInt(ageControlSliderRadial.CurrentValue)].ToString(), SendMessageOptions.DontRequireReceiver);
		}
		this.ComputePlanCost();
	}

	/// <summary>
	/// Angles are measured clockwise from the top. The constant converts degrees to radians, and Y
	/// is subtracted because screen Y grows downward. At angle 0 the icon is centred horizontally
	/// just above the top edge. The Y centre uses the width, so the panel is treated as square.
	/// </summary>
	private void SetupPlanCategory(AgeTransform tableitem, string categoryName, int index)
	{
		GuiElement element;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(categoryName, out element))
		{
			tableitem.GetChildren()[0].AgeTooltip.Content = element.Title;
			Texture2D image;
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Small, out image))
			{
				tableitem.GetChildren()[0].GetComponent<AgePrimitiveImage>().Image = image;
			}
		}
		float angle = this.startAngle + this.angleIncrement * index;
		float halfWidth = 0.5f * base.AgeTransform.Width;
		// Half the icon's width plus a margin scaled by the high-definition factor keeps the icon
		// clear of the outer ring.
		float iconOffset = tableitem.Width * 0.5f + 2f * AgeUtils.HighDefinitionFactor;
		tableitem.X = halfWidth + (halfWidth + iconOffset) * Mathf.Cos(0.0174532924f * (90f - angle)) - tableitem.Width * 0.5f;
		tableitem.Y = halfWidth - (halfWidth + iconOffset) * Mathf.Sin(0.0174532924f * (90f - angle)) - tableitem.Height * 0.5f;
	}

	private void SetupPlanCircle(AgeTransform tableitem, float radius, int index)
	{
		AgePrimitiveArc arc = tableitem.GetComponent<AgePrimitiveArc>();
		arc.Radius = radius;
	}

	/// <summary>
	/// Mappers are added in class order, which matches the index OnDragSliderCB uses to find them.
	/// </summary>
	private void SetupPlanEffectBreakdown(AgeTransform tableitem, float angle, int index)
	{
		float halfWidth = 0.5f * this.PlanEffectBreakdownContainer.Width;
		// The offset grows with |cos(90 - angle)|. The horizontal push is 0.7 × height at the top
		// spoke and 1.4 × height at a side spoke.
		float horizontalOffset = tableitem.Height * 0.7f + Mathf.Abs(tableitem.Height * 0.7f * Mathf.Cos(0.0174532924f * (90f - angle)));
		float verticalOffset = tableitem.Height * 0.6f + Mathf.Abs(tableitem.Height * 0.6f * Mathf.Cos(0.0174532924f * (90f - angle)));
		tableitem.X = halfWidth + (halfWidth + horizontalOffset) * Mathf.Cos(0.0174532924f * (90f - angle)) - tableitem.Width * 0.5f;
		tableitem.Y = halfWidth - (halfWidth + verticalOffset) * Mathf.Sin(0.0174532924f * (90f - angle)) - tableitem.Height * 0.5f;
		PlanEffectBreakdownMapper breakdownMapper = tableitem.GetComponent<PlanEffectBreakdownMapper>();
		breakdownMapper.Initialize(base.GuiService, this.Empire, this.empirePlanClasses[index]);
		this.planEffectMappers.Add(breakdownMapper);
	}

	private void SetupPlanLine(AgeTransform tableitem, float angle, int index)
	{
		AgePrimitiveLineRadial line = tableitem.GetComponent<AgePrimitiveLineRadial>();
		line.Angle = angle;
		line.MinRadius = this.CenterDiskRadius;
	}

	/// <summary>
	/// The slider's value is the plan level, from 0 to planDepth - 1 in steps of 1, drawn over the
	/// same radii as the rings.
	/// </summary>
	private void SetupPlanSlider(AgeTransform tableitem, float angle, int index)
	{
		tableitem.Enable = this.Interactive;
		AgeControlSliderRadial slider = tableitem.GetComponent<AgeControlSliderRadial>();
		slider.Angle = angle;
		slider.MinRadius = this.minRadius;
		slider.MaxRadius = this.maxRadius;
		slider.MinValue = 0f;
		slider.MaxValue = this.planDepth - 1;
		slider.CurrentValue = slider.MinValue;
		slider.Increment = 1f;
		for (int i = 0; i < slider.AgeTransform.GetChildren().Count; i++)
		{
			AgePrimitiveImage componentInChildren = slider.AgeTransform.GetChildren()[i].GetComponentInChildren<AgePrimitiveImage>();
			if (componentInChildren != null)
			{
				componentInChildren.AgeTransform.LocalMatrix = true;
				componentInChildren.AgeTransform.TiltAngle = angle;
			}
		}
		// Callbacks are wired by method name. Renaming OnDragSliderCB or OnReleaseSliderCB breaks
		// them without any compile error.
		slider.OnDragObject = base.gameObject;
		slider.OnDragMethod = "OnDragSliderCB";
		slider.OnDragData = index.ToString();
		slider.OnReleaseObject = base.gameObject;
		slider.OnReleaseMethod = "OnReleaseSliderCB";
		slider.OnReleaseData = index.ToString();
		this.sliders.Add(slider);
	}

	/// <summary>
	/// The click zone reaches 5 degrees either side of the spoke and 0.05 past each end of the
	/// slider's radius range.
	/// </summary>
	private void SetupPlanSliderLine(AgeTransform tableitem, float angle, int index)
	{
		tableitem.Enable = this.Interactive;
		AgeControlSliderLineRadial sliderLine = tableitem.GetComponent<AgeControlSliderLineRadial>();
		sliderLine.MinAngle = angle - 5f;
		sliderLine.MaxAngle = angle + 5f;
		sliderLine.MinRadius = this.minRadius - 0.05f;
		sliderLine.MaxRadius = this.maxRadius + 0.05f;
		sliderLine.OnLineClickObject = base.gameObject;
		sliderLine.OnLineClickMethod = "OnClickSliderLineCB";
		sliderLine.OnLineClickData = index.ToString();
		this.sliderLines.Add(sliderLine);
	}

	/// <summary>
	/// Any change to the plan queue redraws the sliders from the provider's current plans.
	/// </summary>
	private void EmpirePlanProvider_EmpirePlanQueueChanged(object sender, ConstructionChangeEventArgs e)
	{
		this.RefreshContent();
	}
}
