/*
 * Lets the player pick one of the minor factions the empire can assimilate, shows that faction's
 * details and unlocked unit, and posts orders to assimilate, dismiss or swap it. Bind hooks the
 * interior department's collection-changed event so any change in assimilated factions reruns
 * RefreshContent, and Unbind removes that hook. OnLoadGame must have created the row list and row
 * delegate before RefreshContent runs. RefreshContent rebuilds the table rows, settles the
 * selection, then RefreshButtons and RefreshFaction redraw the buttons and detail area from
 * SelectedMinorFaction. Assimilating into an occupied slot asks for confirmation and then posts a
 * single order holding two instructions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class MinorFactionChoiceModalPanel : GuiPlayerControllerModalPanel
{
	/// <summary>
	/// Passed unchanged to every row's SetupFactionItem, next to that row's own index among the
	/// assimilated factions.
	/// </summary>
	public int OriginSlot
	{
		get;
		set;
	}

	public MinorFaction SelectedMinorFaction
	{
		get;
		set;
	}

	/// <summary>
	/// OnShow copies this into SelectedMinorFaction so the panel opens on the slot's faction. When
	/// it is non-null, assimilating becomes a replace that first dismisses it.
	/// </summary>
	public MinorFaction CurrentlyAssimilatedInSlot
	{
		get;
		set;
	}

	/// <summary>
	/// The tooltip data was created in OnLoad; its context is switched here to the bound empire so
	/// the tooltip reads that empire's properties.
	/// </summary>
	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		if (this.Empire != null)
		{
			this.departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.AssimilatedFactionsCollectionChanged += this.DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged;
			}
			if (this.EmpirePointsValue.AgeTransform.AgeTooltip != null)
			{
				SimulationPropertyTooltipData simulationPropertyTooltipData = this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
				if (simulationPropertyTooltipData != null)
				{
					simulationPropertyTooltipData.Context = empire;
				}
			}
		}
	}

	/// <summary>
	/// Tooltip and event cleanup only run when Bind found the interior agency, since both steps
	/// hang off that field.
	/// </summary>
	public override void Unbind()
	{
		base.Unbind();
		if (this.departmentOfTheInterior != null)
		{
			if (this.EmpirePointsValue.AgeTransform.AgeTooltip != null)
			{
				SimulationPropertyTooltipData simulationPropertyTooltipData = this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
				if (simulationPropertyTooltipData != null)
				{
					simulationPropertyTooltipData.Context = null;
				}
			}
			this.departmentOfTheInterior.AssimilatedFactionsCollectionChanged -= this.DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged;
			this.departmentOfTheInterior = null;
		}
		this.SelectedMinorFaction = null;
	}

	/// <summary>
	/// Order matters here: the empire point text, then the row list refilled from the interior
	/// department, then rows reserved and set up through the cached delegate, then the selection
	/// restored on the new rows.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (base.IsHiding)
		{
			return;
		}
		if (this.EmpirePointsValue != null)
		{
			float empirePointStock;
			DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
			// A failed lookup is ignored here, and the display then uses whatever stock value came
			// back with.
			if (!departmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out empirePointStock, false))
			{
			}
			float empirePointNet;
			departmentOfTheTreasury.TryGetNetResourceValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out empirePointNet, false);
			this.EmpirePointsValue.Text = GuiFormater.FormatStockAndNet(empirePointStock, empirePointNet, SimulationProperties.EmpirePoint, 1);
		}
		// The list is cleared and refilled by reference, so its order matches the order of the
		// table rows.
		this.availableMinorEmpires.Clear();
		this.departmentOfTheInterior.GetAssimilableMinorEmpires(ref this.availableMinorEmpires);
		this.MinorFactionTable.ReserveChildren(this.availableMinorEmpires.Count, this.MinorFactionItemPrefab, "MinorFaction");
		this.MinorFactionTable.RefreshChildrenIList<MinorEmpire>(this.availableMinorEmpires, this.setupMinorEmpireSlotDelegate, true, false);
		List<MinorFactionItem> children = this.MinorFactionTable.GetChildren<MinorFactionItem>(true);
		if (children.Count > 0)
		{
			// When nothing is selected, for example on an empty slot, the first row's faction
			// becomes the default. With no rows at all the selection is left as it was.
			if (this.SelectedMinorFaction == null)
			{
				this.SelectedMinorFaction = children[0].MinorEmpire.MinorFaction;
			}
			this.TryToReselectMinorFaction();
		}
		this.RefreshButtons();
		this.RefreshFaction();
	}

	/// <summary>
	/// The movie is hidden before the base hide runs.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		this.MinorFactionMovie.AgeTransform.Visible = false;
		yield return base.OnHide(instant);
		yield break;
	}

	/// <summary>
	/// The tooltip is configured once per load; its client data lists the empire point properties
	/// in a fixed comma-separated format.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		if (this.EmpirePointsValue.AgeTransform.AgeTooltip != null)
		{
			this.EmpirePointsValue.AgeTransform.AgeTooltip.Class = "FIDS";
			this.EmpirePointsValue.AgeTransform.AgeTooltip.Content = "none";
			this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData = new SimulationPropertyTooltipData(SimulationProperties.NetEmpirePoint, string.Format("{0},{1},{2},!{3}", new object[]
			{
				SimulationProperties.NetCityEmpirePoint,
				SimulationProperties.EmpirePoint,
				SimulationProperties.NetEmpirePoint,
				SimulationProperties.EmpirePointUpkeep
			}), base.Empire);
		}
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// RefreshContent depends on both this list and the delegate, and OnUnloadGame sets both
		// back to null.
		this.availableMinorEmpires = new List<MinorEmpire>();
		IGuiService service = Services.GetService<IGuiService>();
		this.GuiEffectMapper.Initialize(service, true);
		this.setupMinorEmpireSlotDelegate = new AgeTransform.RefreshTableItem<MinorEmpire>(this.SetupMinorEmpireSlot);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.SelectedMinorFaction = this.CurrentlyAssimilatedInSlot;
		this.RefreshContent();
		yield break;
	}

	/// <summary>
	/// Rows are destroyed before the list that fed them is dropped, and both before the base
	/// unload.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.setupMinorEmpireSlotDelegate = null;
		this.MinorFactionTable.DestroyAllChildren();
		this.availableMinorEmpires.Clear();
		this.availableMinorEmpires = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Runs only when the player answers Ok. The first instruction names the slot's current faction
	/// and leaves AssimilationState unset; the second sets it true for the selected faction. Both
	/// go in one order, so the swap is posted as a single order.
	/// </summary>
	private void ConfirmAssimilateWithDismiss(object sender, MessagePanelResultEventArgs e)
	{
		MessagePanelResult result = e.Result;
		if (result != MessagePanelResult.Ok)
		{
			return;
		}
		OrderAssimilateFaction.AssimilationInstruction assimilationInstruction = new OrderAssimilateFaction.AssimilationInstruction();
		assimilationInstruction.FactionName = this.CurrentlyAssimilatedInSlot.Name;
		OrderAssimilateFaction.AssimilationInstruction assimilationInstruction2 = new OrderAssimilateFaction.AssimilationInstruction();
		assimilationInstruction2.AssimilationState = true;
		assimilationInstruction2.FactionName = this.SelectedMinorFaction.Name;
		OrderAssimilateFaction order = new OrderAssimilateFaction(this.Empire.Index, new OrderAssimilateFaction.AssimilationInstruction[]
		{
			assimilationInstruction,
			assimilationInstruction2
		});
		this.PlayerController.PostOrder(order);
		this.Hide(false);
	}

	/// <summary>
	/// On Ok, posts one order with state false for the selected faction and closes the panel; on
	/// Cancel the panel stays open.
	/// </summary>
	private void ConfirmDismiss(object sender, MessagePanelResultEventArgs e)
	{
		MessagePanelResult result = e.Result;
		if (result != MessagePanelResult.Ok)
		{
			return;
		}
		OrderAssimilateFaction order = new OrderAssimilateFaction(this.Empire.Index, this.SelectedMinorFaction.Name, false);
		this.PlayerController.PostOrder(order);
		this.Hide(false);
	}

	private void DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// Hides the panel on every path, including when nothing is selected and before any
	/// confirmation answer arrives. The confirmation handler reads CurrentlyAssimilatedInSlot and
	/// SelectedMinorFaction only when the player answers.
	/// </summary>
	private void OnAssimilateCB(GameObject obj)
	{
		if (this.PlayerController != null && this.SelectedMinorFaction != null)
		{
			if (this.CurrentlyAssimilatedInSlot != null)
			{
				// The format receives the slot's current faction name first and the selected
				// faction name second.
				this.temp = string.Format(AgeLocalizer.Instance.LocalizeString("%MinorFactionConfirmDismissReplaceFormat"), this.CurrentlyAssimilatedInSlot.LocalizedName, this.SelectedMinorFaction.LocalizedName);
				MessagePanel.Instance.Show(this.temp, string.Empty, MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.ConfirmAssimilateWithDismiss), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
			}
			else
			{
				OrderAssimilateFaction order = new OrderAssimilateFaction(this.Empire.Index, this.SelectedMinorFaction.Name, true);
				this.PlayerController.PostOrder(order);
			}
		}
		this.Hide(false);
	}

	/// <summary>
	/// Unlike assimilation, this does not hide the panel itself; ConfirmDismiss does that on Ok.
	/// </summary>
	private void OnDismissCB(GameObject obj)
	{
		if (this.PlayerController != null && this.SelectedMinorFaction != null)
		{
			this.temp = string.Format(AgeLocalizer.Instance.LocalizeString("%MinorFactionConfirmDismissFormat"), new object[]
			{
				this.SelectedMinorFaction.LocalizedName
			});
			MessagePanel.Instance.Show(this.temp, string.Empty, MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.ConfirmDismiss), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
		}
	}

	private void OnCancelCB(GameObject obj)
	{
		this.Hide(false);
	}

	/// <summary>
	/// obj is the clicked toggle's game object. Only the row owning that toggle is switched on, all
	/// others off, and the selection comes from that row's data object.
	/// </summary>
	private void OnSelectItemCB(GameObject obj)
	{
		for (int i = 0; i < this.MinorFactionTable.GetChildren().Count; i++)
		{
			MinorFactionItem minorFactionItem = this.MinorFactionTable.GetChildren()[i].GetComponent<MinorFactionItem>();
			minorFactionItem.Toggle.State = (obj == minorFactionItem.Toggle.gameObject);
			if (minorFactionItem.Toggle.State)
			{
				this.SelectedMinorFaction = (minorFactionItem.Toggle.OnSwitchDataObject as MinorEmpire).MinorFaction;
			}
		}
		this.RefreshButtons();
		this.RefreshFaction();
	}

	/// <summary>
	/// Three states. Nothing selected hides both buttons. A selection that is already assimilated,
	/// matched by name, shows only Dismiss and clears the cost. Otherwise Assimilate shows, is
	/// enabled only when the empire can afford it, and shows the cost in empire points.
	/// </summary>
	private void RefreshButtons()
	{
		if (this.SelectedMinorFaction == null)
		{
			this.AssimilateButton.Visible = false;
			this.DismissButton.Visible = false;
		}
		else if (this.departmentOfTheInterior.AssimilatedFactions.Any((Faction match) => match.Name == this.SelectedMinorFaction.Name))
		{
			this.AssimilateButton.Visible = false;
			this.AssimilateCostLabel.Text = string.Empty;
			this.DismissButton.Visible = true;
		}
		else
		{
			this.AssimilateButton.Visible = true;
			this.AssimilateButton.Enable = this.departmentOfTheInterior.CanAffordAssimilation();
			float assimilationCost = DepartmentOfTheInterior.GetAssimilationCost(base.Empire);
			this.AssimilateCostLabel.Text = GuiFormater.FormatInstantCost(base.Empire, assimilationCost, DepartmentOfTheTreasury.Resources.EmpirePoint, false, 1);
			this.DismissButton.Visible = false;
		}
	}

	/// <summary>
	/// Title, description and portrait come from the GUI element keyed by the faction name. If no
	/// element is found, those widgets keep their previous values.
	/// </summary>
	private void RefreshFaction()
	{
		if (base.IsHiding)
		{
			return;
		}
		if (this.SelectedMinorFaction != null)
		{
			IGuiService service = Services.GetService<IGuiService>();
			IGuiPanelHelper guiPanelHelper = service.GuiPanelHelper;
			Faction selectedMinorFaction = this.SelectedMinorFaction;
			GuiElement guiElement;
			if (guiPanelHelper.TryGetGuiElement(selectedMinorFaction.Name, out guiElement))
			{
				this.MinorFactionTitle.Text = guiElement.Title;
				this.MinorFactionDescription.Text = guiElement.Description;
				Texture2D texture;
				if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out texture))
				{
					this.MinorFactionPortrait.Image = texture;
				}
				else
				{
					this.MinorFactionPortrait.Image = null;
				}
				this.MinorFactionMovie.AgeTransform.Visible = false;
			}
			this.effectDescriptions.Clear();
			MinorFaction minorFaction = selectedMinorFaction as MinorFaction;
			// Effects are parsed only when the faction provides descriptor effects; otherwise the
			// mapper's effects are unloaded.
			if (minorFaction is IDescriptorEffectProvider)
			{
				service.GuiSimulationParser.ParseSimulationDescriptor(minorFaction, this.effectDescriptions, null);
				this.GuiEffectMapper.LoadEffects(this.effectDescriptions);
				// The effects area is sized to the list height plus its top margin so the scroll
				// view fits it, then scrolled back to the top.
				this.EffectsTransform.Height = this.GuiEffectMapper.EffectsList.Height + this.GuiEffectMapper.EffectsList.PixelMarginTop;
				this.EffectsScrollview.ResetUp();
			}
			else
			{
				this.GuiEffectMapper.UnloadEffects();
			}
			this.GuiEffectMapper.GetComponent<AgeTransform>().Visible = true;
			IDatabase<UnitBodyDefinition> database = Databases.GetDatabase<UnitBodyDefinition>(false);
			UnitBodyDefinition[] values = database.GetValues();
			UnitBodyDefinition unitBodyDefinition = null;
			if (values != null)
			{
				// Array.Find returns the first unit body whose affinity name equals the faction's
				// affinity name, or null. Bodies with no affinity are skipped.
				unitBodyDefinition = Array.Find<UnitBodyDefinition>(values, (UnitBodyDefinition definition) => definition.Affinity != null && definition.Affinity.Name == selectedMinorFaction.Affinity.Name);
			}
			if (unitBodyDefinition != null)
			{
				if (guiPanelHelper.TryGetGuiElement(unitBodyDefinition.Name, out guiElement))
				{
					this.UnlockName.Text = guiElement.Title;
					Texture2D unlockTexture;
					if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out unlockTexture))
					{
						// When no icon is found, the portrait image is cleared, like the
						// faction portrait.
						this.UnlockPortrait.Image = unlockTexture;
					}
					else
					{
						this.UnlockPortrait.Image = null;
					}
					AgeTooltip ageTooltip = this.UnlockPortrait.AgeTransform.AgeTooltip;
					if (ageTooltip != null)
					{
						// The tooltip shows the unit body itself: its class and name, with the
						// definition as client data.
						ageTooltip.Class = (string)unitBodyDefinition.TooltipClass;
						ageTooltip.Content = (string)unitBodyDefinition.Name;
						ageTooltip.ClientData = unitBodyDefinition;
					}
				}
				// The class label comes from the GUI element of the body's subcategory, looked up
				// separately from the body's own element.
				if (guiPanelHelper.TryGetGuiElement(unitBodyDefinition.SubCategory, out guiElement))
				{
					this.UnlockClass.Text = guiElement.Title;
				}
			}
			else
			{
				// With no matching unit body, a dash stands in for the name.
				this.UnlockName.Text = "-";
				this.UnlockClass.Text = string.Empty;
				this.UnlockPortrait.Image = null;
			}
		}
		else
		{
			this.MinorFactionMovie.AgeTransform.Visible = false;
			this.MinorFactionTitle.Text = string.Empty;
			this.MinorFactionDescription.Text = string.Empty;
			this.MinorFactionPortrait.Image = null;
			this.UnlockName.Text = string.Empty;
			this.UnlockClass.Text = string.Empty;
			this.UnlockAction.Text = string.Empty;
			this.UnlockPortrait.Image = null;
			this.GuiEffectMapper.GetComponent<AgeTransform>().Visible = false;
		}
	}

	/// <summary>
	/// originSlot ends as the index of the last assimilated faction whose name matches, or -1 if
	/// none does. Example: with assimilated factions [A, B], the row for B gets isAssimilated true
	/// and originSlot 1.
	/// </summary>
	private void SetupMinorEmpireSlot(AgeTransform tableitem, MinorEmpire minorEmpire, int index)
	{
		bool isAssimilated = false;
		int originSlot = -1;
		ReadOnlyCollection<Faction> assimilatedFactions = this.departmentOfTheInterior.AssimilatedFactions;
		for (int i = 0; i < assimilatedFactions.Count; i++)
		{
			if (this.departmentOfTheInterior.AssimilatedFactions[i].Name == minorEmpire.Name)
			{
				isAssimilated = true;
				originSlot = i;
			}
		}
		MinorFactionItem minorFactionItem = tableitem.GetComponent<MinorFactionItem>();
		minorFactionItem.SetupFactionItem(minorEmpire, isAssimilated, this.OriginSlot, originSlot, base.gameObject);
		// Every row starts unselected; TryToReselectMinorFaction then switches on the row matching
		// the selection.
		minorFactionItem.Toggle.State = false;
	}

	private void TryToReselectMinorFaction()
	{
		List<MinorFactionItem> children = this.MinorFactionTable.GetChildren<MinorFactionItem>(true);
		for (int i = 0; i < children.Count; i++)
		{
			// Compares each row's faction with the selection using ==, so at most the matching
			// rows end switched on.
			children[i].Toggle.State = (children[i].MinorEmpire.MinorFaction == this.SelectedMinorFaction);
		}
		this.RefreshButtons();
		this.RefreshFaction();
	}

	/// <summary>
	/// Holds one MinorFactionItem row per entry in availableMinorEmpires.
	/// </summary>
	public AgeTransform MinorFactionTable;

	public Transform MinorFactionItemPrefab;

	public AgePrimitiveBinkMovie MinorFactionMovie;

	public AgePrimitiveImage MinorFactionPortrait;

	public AgePrimitiveLabel MinorFactionTitle;

	public AgePrimitiveLabel MinorFactionDescription;

	public AgeControlScrollView EffectsScrollview;

	public AgeTransform EffectsTransform;

	public GuiEffectMapper GuiEffectMapper;

	public AgePrimitiveImage UnlockPortrait;

	public AgePrimitiveLabel UnlockName;

	public AgePrimitiveLabel UnlockClass;

	public AgePrimitiveLabel UnlockAction;

	public AgeTransform AssimilateButton;

	public AgePrimitiveLabel AssimilateCostLabel;

	public AgeTransform DismissButton;

	public AgePrimitiveLabel EmpirePointsValue;

	/// <summary>
	/// Created in OnLoadGame, refilled on each RefreshContent, and cleared and nulled on unload.
	/// </summary>
	private List<MinorEmpire> availableMinorEmpires;

	/// <summary>
	/// Set by Bind when the empire has the agency and cleared by Unbind; the refresh and row setup
	/// methods read it without a null check.
	/// </summary>
	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// Cached once in OnLoadGame and passed to the table for each row setup.
	/// </summary>
	private AgeTransform.RefreshTableItem<MinorEmpire> setupMinorEmpireSlotDelegate;

	/// <summary>
	/// Reused buffer, cleared before each parse of the selected faction's effects.
	/// </summary>
	private List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();

	/// <summary>
	/// Holds the last confirmation message text shown in the message panel.
	/// </summary>
	private string temp = string.Empty;
}
