/*
 * Runs the quest journal screen. Bind hooks the empire's QuestJournal and refreshes on its events.
 * RefreshContent builds a state mask from the filter toggles, gathers the non-hidden quests that
 * match, keeps or picks CurrentQuest, and fills the quest table. RefreshQuestInformation then
 * draws the chosen quest and its steps. OnLoad must run before RefreshContent because it creates
 * the lists and the toggle-to-state map. OnLoadGame must also run first because it creates the row
 * delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using UnityEngine;

public class GameQuestScreen : GuiPlayerControllerScreen
{
	public AgeTransform FilterTable;
	public AgeTransform QuestTable;
	public AgeControlScrollView QuestTableScrollview;

	public Transform QuestItemPrefab;
	public AgeTransform QuestInformationPanel;

	public AgePrimitiveImage CurrentQuestImage;
	public AgePrimitiveLabel CurrentQuestTitle;
	public AgeControlScrollView CurrentQuestDescriptionScrollview;
	public AgePrimitiveLabel CurrentQuestDescription;

	public AgePrimitiveImage CurrentQuestTypeIcon;
	public AgePrimitiveLabel CurrentQuestTypeTitle;
	public AgePrimitiveLabel CurrentQuestObjective;
	public AgePrimitiveLabel CurrentQuestOutcome;

	public AgeTransform CurrentQuestStepsTable;
	public AgeControlScrollView CurrentQuestStepsTableScrollview;

	public Transform QuestStepPrefab;

	/// <summary>
	/// Bit mask of QuestState flags. RefreshContent rebuilds it from the toggles, using Unstarted
	/// as the empty mask.
	/// </summary>
	private QuestState filter;
	/// <summary>
	/// Holds one toggle per FilterTable child, in child order. Index i pairs with filterNames[i]
	/// and with the mask stored for it in filtersByToggle.
	/// </summary>
	private List<AgeControlToggle> filterToggles;
	private Dictionary<AgeControlToggle, QuestState> filtersByToggle;
	private List<StaticString> filterNames;

	private List<Quest> filteredQuests;
	/// <summary>
	/// Holds the step rows that were visible after the last step refresh. RefreshQuestInformation
	/// dims them or masks them as unknown.
	/// </summary>
	private List<QuestStepItem> activeQuestSteps;

	/// <summary>
	/// Created in OnLoadGame and cleared in OnUnloadGame. RefreshContent hands it to the quest
	/// table to draw each row.
	/// </summary>
	private AgeTransform.RefreshTableItem<Quest> questItemRefreshDelegate;

	public GameQuestScreen()
	{
		this.EnableCaptureBackgroundOnShow = true;
		this.EnableMenuAudioLayer = true;
	}

	public Quest CurrentQuest { get; set; }

	public QuestJournal QuestJournal { get; private set; }

	/// <summary>
	/// Takes the journal from the empire's DepartmentOfInternalAffairs, if that agency exists. If
	/// the journal is null, no handlers are attached, and Unbind skips the detach.
	/// </summary>
	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		DepartmentOfInternalAffairs agency = empire.GetAgency<DepartmentOfInternalAffairs>();
		if (agency != null)
		{
			this.QuestJournal = agency.QuestJournal;
		}

		if (this.QuestJournal != null)
		{
			this.QuestJournal.Change += this.QuestJournal_Change;
			this.QuestJournal.ActiveQuestChange += this.QuestJournal_ActiveQuestChange;
		}

		if (this.IsVisible)
		{
			this.RefreshContent();
		}
	}

	/// <summary>
	/// The filter set by OnShow is thrown away here, so only the toggle states decide which quests
	/// are listed.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		this.filter = QuestState.Unstarted;
		// Each toggle that is on ORs in its mapped mask. For example, Current and Failed both on
		// gives InProgress | Failed.
		for (int i = 0; i < this.FilterTable.GetChildren().Count; i++)
		{
			AgeControlToggle key = this.filterToggles[i];
			if (key.State)
			{
				this.filter |= this.filtersByToggle[key];
			}
		}

		this.filteredQuests.Clear();
		// Walks every QuestState value and reads the journal for each one that overlaps the mask.
		// With the All toggle, this reads InProgress, Completed and Failed quests, in enum order.
		foreach (QuestState questState in Enum.GetValues(typeof(QuestState)))
		{
			if ((questState & this.filter) != QuestState.Unstarted)
			{
				this.filteredQuests.AddRange(from q in this.QuestJournal.Read(questState)
											 where !q.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden)
											 select q);
			}
		}

		// Keeps the selected quest if it survives the filter; otherwise selects the first quest
		// listed. An empty list clears the selection, which hides the information panel.
		if (this.filteredQuests.Count > 0)
		{
			if (this.CurrentQuest != null && !this.filteredQuests.Contains(this.CurrentQuest))
			{
				this.CurrentQuest = null;
			}

			if (this.CurrentQuest == null)
			{
				this.CurrentQuest = this.filteredQuests[0];
			}
		}
		else
		{
			this.CurrentQuest = null;
		}

		this.QuestTable.Width = this.QuestTableScrollview.AgeTransform.Width;
		// Reserves at least one row per quest before the rows are refreshed through the delegate.
		// QuestItemRefresh then marks the selected row and the pinned row.
		this.QuestTable.ReserveChildren(this.filteredQuests.Count, this.QuestItemPrefab, "Quest");
		this.QuestTable.RefreshChildrenIList(this.filteredQuests, this.questItemRefreshDelegate, true, false);
		this.QuestTable.ArrangeChildren();
		this.QuestTableScrollview.ResetLeft();
		this.RefreshQuestInformation();
	}

	/// <summary>
	/// Step rows are unbound before CurrentQuest is cleared. Handlers are detached in the reverse
	/// of the order Bind attached them.
	/// </summary>
	public override void Unbind()
	{
		this.UnbindStepItems();
		this.CurrentQuest = null;
		if (this.QuestJournal != null)
		{
			this.QuestJournal.ActiveQuestChange -= this.QuestJournal_ActiveQuestChange;
			this.QuestJournal.Change -= this.QuestJournal_Change;
			this.QuestJournal = null;
		}

		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Clearing the selection here means the next show starts from its parameter or from the
		// pinned quest, not from the last quest viewed.
		this.CurrentQuest = null;
		base.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Quest);
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.filter = QuestState.Unstarted;
		this.filterToggles = new List<AgeControlToggle>();
		this.filtersByToggle = new Dictionary<AgeControlToggle, QuestState>();
		this.filterNames = new List<StaticString>();
		// These four keys are in the same order as the filter toggles: all, current, complete,
		// failed. If no GUI element is found for a key, the toggle keeps its prefab image and
		// text.
		this.filterNames.Add("QuestStatusAll");
		this.filterNames.Add("QuestStatusCurrent");
		this.filterNames.Add("QuestStatusComplete");
		this.filterNames.Add("QuestStatusFailed");
		for (int i = 0; i < this.FilterTable.GetChildren().Count; i++)
		{
			this.filterToggles.Add(this.FilterTable.GetChildren()[i].GetComponent<AgeControlToggle>());
			this.filterToggles[i].OnSwitchMethod = "OnFilterSwitch";
			this.filterToggles[i].OnSwitchObject = base.gameObject;
			// All toggles start off. OnShow decides which one is on.
			this.filterToggles[i].State = false;
			ExtendedGuiElement extendedGuiElement = null;
			GuiElement guiElement;
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.filterNames[i], out guiElement))
			{
				extendedGuiElement = (ExtendedGuiElement)guiElement;
			}

			for (int j = 0; j < this.filterToggles[i].AgeTransform.GetChildren().Count; j++)
			{
				AgeTransform ageTransform = this.filterToggles[i].AgeTransform.GetChildren()[j];
				// Child names ending in "Img" take the element's small icon and its color. Names
				// ending in "Title" take its title and color. Other children are left alone.
				if (ageTransform.name.EndsWith("Img"))
				{
					if (extendedGuiElement != null)
					{
						Texture2D image;
						if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(extendedGuiElement, GuiPanel.IconSize.Small, out image))
						{
							ageTransform.GetComponent<AgePrimitiveImage>().Image = image;
						}

						ageTransform.AgePrimitive.TintColor = extendedGuiElement.Color;
					}
				}
				else if (ageTransform.name.EndsWith("Title"))
				{
					if (extendedGuiElement != null)
					{
						ageTransform.GetComponent<AgePrimitiveLabel>().Text = extendedGuiElement.Title;
						ageTransform.AgePrimitive.TintColor = extendedGuiElement.Color;
					}
				}
			}
		}

		// The first toggle covers every state except Unstarted. The others each cover one state.
		this.filtersByToggle.Add(this.filterToggles[0], (QuestState.InProgress | QuestState.Completed | QuestState.Failed));
		this.filtersByToggle.Add(this.filterToggles[1], QuestState.InProgress);
		this.filtersByToggle.Add(this.filterToggles[2], QuestState.Completed);
		this.filtersByToggle.Add(this.filterToggles[3], QuestState.Failed);
		this.filteredQuests = new List<Quest>();
		this.activeQuestSteps = new List<QuestStepItem>();
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.questItemRefreshDelegate = new AgeTransform.RefreshTableItem<Quest>(this.QuestItemRefresh);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Quest);
		base.GuiService.Show(typeof(EmpireBannerPanel), new object[]
		{
			EmpireBannerPanel.Full
		});
		base.GuiService.Show(typeof(CurrentQuestPanel), new object[0]);
		// Defaults to in-progress quests. A Quest passed as the only parameter becomes the
		// selection and sets the filter to that quest's state.
		this.filter = QuestState.InProgress;
		if (parameters.Length == 1 && parameters[0] is Quest)
		{
			this.CurrentQuest = (parameters[0] as Quest);
			if (this.CurrentQuest != null)
			{
				this.filter = this.CurrentQuest.QuestState;
			}
		}

		// Only the toggle whose mask equals the filter exactly is turned on. The default turns on
		// the Current toggle, never All.
		for (int i = 0; i < this.filterToggles.Count; i++)
		{
			this.filterToggles[i].State = (this.filtersByToggle[this.filterToggles[i]] == this.filter);
		}

		// With no quest passed in, the pinned quest is shown first. RefreshContent still replaces
		// it if the active toggle filters it out.
		if (this.CurrentQuest == null && this.QuestJournal.ActiveQuest != null)
		{
			this.CurrentQuest = this.QuestJournal.ActiveQuest;
		}

		this.RefreshContent();
		yield break;
	}

	protected override void OnUnload()
	{
		this.activeQuestSteps = null;
		this.filteredQuests = null;
		this.filterNames = null;
		this.filtersByToggle = null;
		this.filterToggles = null;
		base.OnUnload();
	}

	/// <summary>
	/// Unbind detaches the journal before the table rows are destroyed, so no journal event can
	/// refresh rows that are gone.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.Unbind();
		this.questItemRefreshDelegate = null;
		this.QuestTable.DestroyAllChildren();
		this.CurrentQuestStepsTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	private void OnCloseCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}

	/// <summary>
	/// Makes the toggles act as a radio group: only the clicked toggle stays on. The selection is
	/// cleared so RefreshContent picks the first quest of the new list.
	/// </summary>
	private void OnFilterSwitch(GameObject obj)
	{
		for (int i = 0; i < this.filterToggles.Count; i++)
		{
			this.filterToggles[i].State = (this.filterToggles[i].gameObject == obj);
		}

		this.CurrentQuest = null;
		this.RefreshContent();
	}

	private void OnLocateQuestOriginCB(GameObject obj)
	{
		if (this.CurrentQuest != null)
		{
		}
	}

	/// <summary>
	/// The quest comes from the row toggle's data object. Switching the toggle on pins that quest
	/// and switching it off unpins. The journal's ActiveQuestChange event then triggers
	/// RefreshContent, which redraws the pin marks.
	/// </summary>
	private void OnPinQuestCB(GameObject obj)
	{
		if (this.QuestJournal == null)
		{
			return;
		}

		AgeControlToggle pinToggle = obj.GetComponent<AgeControlToggle>();
		if (pinToggle.State)
		{
			this.QuestJournal.ActiveQuest = (pinToggle.OnSwitchDataObject as Quest);
		}
		else
		{
			this.QuestJournal.ActiveQuest = null;
		}
	}

	private void RefreshQuestInformation()
	{
		this.QuestInformationPanel.Visible = (this.CurrentQuest != null);
		if (this.QuestInformationPanel.Visible)
		{
			IGuiPanelHelper guiPanelHelper = base.GuiService.GuiPanelHelper;
			GuiElement guiElement = null;
			QuestGuiElement questGuiElement = null;
			// Title, description, image, objective and outcome come from the GUI element named
			// after the quest definition. Without that element, the raw definition name is shown
			// and the other fields are blanked.
			if (guiPanelHelper.TryGetGuiElement(this.CurrentQuest.QuestDefinition.Name, out guiElement))
			{
				this.CurrentQuestTitle.Text = guiElement.Title;
				string description = QuestStepItem.ComputeLocalizedQuestText(guiElement.Description, this.CurrentQuest.LocalizationVariables);
				// The label height is zeroed only when the text changes, so redrawing the same
				// quest leaves the layout alone.
				if (this.CurrentQuestDescription.Text != description)
				{
					this.CurrentQuestDescription.AgeTransform.Height = 0f;
					this.CurrentQuestDescription.Text = description;
				}

				this.CurrentQuestImage.Image = AgeManager.Instance.FindDynamicTexture(guiElement.Icons.Default, false);
				questGuiElement = (guiElement as QuestGuiElement);
				if (questGuiElement != null)
				{
					this.CurrentQuestObjective.Text = QuestStepItem.ComputeLocalizedQuestText(questGuiElement.Objective, this.CurrentQuest.LocalizationVariables);
				}
				else
				{
					this.CurrentQuestObjective.Text = string.Empty;
				}

				// Open quests, whether in progress or unstarted, show a shared "current" text, and
				// failed quests show a shared "failed" text. Only completed quests use the
				// element's own Outcome, and only if the element is a QuestGuiElement.
				if (this.CurrentQuest.QuestState == QuestState.InProgress || this.CurrentQuest.QuestState == QuestState.Unstarted)
				{
					this.CurrentQuestOutcome.Text = QuestStepItem.ComputeLocalizedQuestText("%QuestStatusCurrentDescription", this.CurrentQuest.LocalizationVariables);
				}
				else if (this.CurrentQuest.QuestState == QuestState.Failed)
				{
					this.CurrentQuestOutcome.Text = QuestStepItem.ComputeLocalizedQuestText("%QuestStatusFailedDescription", this.CurrentQuest.LocalizationVariables);
				}
				else if (questGuiElement != null)
				{
					this.CurrentQuestOutcome.Text = QuestStepItem.ComputeLocalizedQuestText(questGuiElement.Outcome, this.CurrentQuest.LocalizationVariables);
				}
				else
				{
					this.CurrentQuestOutcome.Text = string.Empty;
				}
			}
			else
			{
				this.CurrentQuestDescription.AgeTransform.Height = 0f;
				this.CurrentQuestTitle.Text = this.CurrentQuest.QuestDefinition.Name;
				this.CurrentQuestDescription.Text = string.Empty;
				this.CurrentQuestObjective.Text = string.Empty;
				this.CurrentQuestOutcome.Text = string.Empty;
				this.CurrentQuestImage.Image = null;
			}

			QuestItem.DisplayQuestType(base.GuiService.GuiPanelHelper, this.CurrentQuest, this.Empire, true, this.CurrentQuestTypeTitle, this.CurrentQuestTypeIcon);
			// Rows bound to the previously shown quest are unbound before being rebound to
			// CurrentQuest's steps.
			this.UnbindStepItems();
			this.CurrentQuestStepsTable.Height = this.CurrentQuestStepsTableScrollview.AgeTransform.Height;
			if (this.CurrentQuest.QuestDefinition.Steps != null && this.CurrentQuest.QuestDefinition.Steps.Length > 0)
			{
				this.CurrentQuestStepsTable.Visible = true;
				this.CurrentQuestStepsTable.ReserveChildren(this.CurrentQuest.QuestDefinition.Steps.Length, this.QuestStepPrefab, "Step");
				this.CurrentQuestStepsTable.RefreshChildrenArray(this.CurrentQuest.QuestDefinition.Steps, new AgeTransform.RefreshTableItem<QuestStep>(this.QuestStepItemRefresh), true, true);
				this.CurrentQuestStepsTable.ArrangeChildren();
				this.activeQuestSteps.Clear();
				// Only visible rows are collected, because the table can hold more children than
				// this quest has steps.
				for (int i = 0; i < this.CurrentQuestStepsTable.GetChildren().Count; i++)
				{
					if (this.CurrentQuestStepsTable.GetChildren()[i].Visible)
					{
						this.activeQuestSteps.Add(this.CurrentQuestStepsTable.GetChildren()[i].GetComponent<QuestStepItem>());
					}
				}

				// A step counts as known when the quest has an index for its name and its state at
				// that index is not Unstarted. For example, StepStates [Completed, InProgress,
				// Unstarted] makes the first two steps known.
				QuestStep[] knownSteps = (from step in this.CurrentQuest.QuestDefinition.Steps
										  where this.CurrentQuest.GetStepIndexByName(step.Name) != -1 && this.CurrentQuest.StepStates[this.CurrentQuest.GetStepIndexByName(step.Name)] != QuestState.Unstarted
										  select step).ToArray<QuestStep>();
				for (int j = 0; j < this.activeQuestSteps.Count; j++)
				{
					QuestStepItem currentQuestStepItem = this.activeQuestSteps[j];
					// The flag is true when no known step matches this row's StepIndex. Such a row
					// is drawn at half alpha.
					bool isUnknownStep = knownSteps.FirstOrDefault((QuestStep match) => this.CurrentQuest.GetStepIndexByName(match.Name) == currentQuestStepItem.StepIndex) == null;
					currentQuestStepItem.AgeTransform.Alpha = ((!isUnknownStep) ? 1f : 0.5f);
					bool alwaysVisible = currentQuestStepItem.QuestStep.AlwaysVisible;
					// Unknown steps that are not AlwaysVisible show "?" with the "current" status
					// icon and color, no tooltip, and an unknown reward. AlwaysVisible steps stay
					// dimmed but keep their text.
					if (isUnknownStep && !alwaysVisible)
					{
						if (guiPanelHelper.TryGetGuiElement("QuestStatusCurrent", out guiElement))
						{
							ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
							Texture2D image;
							if (guiElement != null && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
							{
								currentQuestStepItem.StatusIcon.Image = image;
							}

							if (extendedGuiElement != null)
							{
								currentQuestStepItem.StatusIcon.TintColor = extendedGuiElement.Color;
							}
						}

						currentQuestStepItem.DescriptionLabel.Text = "?";
						currentQuestStepItem.DescriptionLabel.AgeTransform.AgeTooltip.Content = string.Empty;
						currentQuestStepItem.SetUnknownReward();
					}
				}
			}
			else
			{
				this.CurrentQuestStepsTable.Visible = false;
			}

			this.CurrentQuestStepsTableScrollview.ResetUp();
			this.CurrentQuestDescriptionScrollview.ResetUp();
		}
	}

	/// <summary>
	/// The row's toggle carries its Quest as data. Only rows with alpha above zero are highlighted,
	/// so spare rows hidden by alpha stay unlit.
	/// </summary>
	private void OnSelectQuest(GameObject obj)
	{
		AgeControlToggle questToggle = obj.GetComponent<AgeControlToggle>();
		this.CurrentQuest = (questToggle.OnSwitchDataObject as Quest);
		questToggle.State = true;
		for (int i = 0; i < this.QuestTable.GetChildren().Count; i++)
		{
			QuestItem questItem = this.QuestTable.GetChildren()[i].GetComponent<QuestItem>();
			questItem.SelectionHighlight.State = (questItem.Quest == this.CurrentQuest && questItem.AgeTransform.Alpha > 0f);
		}

		this.RefreshQuestInformation();
	}

	private void OnShowLocation()
	{
		this.HandleCancelRequest();
	}

	/// <summary>
	/// Both journal events redraw only while the screen is visible. OnShow catches up on any
	/// changes missed while it was hidden.
	/// </summary>
	private void QuestJournal_Change(object sender, QuestJournalChangeEventArgs e)
	{
		if (this.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private void QuestJournal_ActiveQuestChange(object sender, QuestJournalChangeEventArgs e)
	{
		if (this.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private void QuestStepItemRefresh(AgeTransform tableitem, QuestStep step, int index)
	{
		QuestStepItem questStepItem = tableitem.GetComponent<QuestStepItem>();
		questStepItem.Bind(this.CurrentQuest, step, index, this.Empire, base.gameObject);
		questStepItem.RefreshContent();
	}

	/// <summary>
	/// A row is marked pinned when its quest is the journal's ActiveQuest, and selected when it is
	/// CurrentQuest.
	/// </summary>
	private void QuestItemRefresh(AgeTransform tableitem, Quest quest, int index)
	{
		QuestItem questItem = tableitem.GetComponent<QuestItem>();
		bool isPinned = this.QuestJournal != null && quest == this.QuestJournal.ActiveQuest;
		questItem.RefreshContent(quest, base.gameObject, this.Empire, quest == this.CurrentQuest, isPinned);
	}

	private void UnbindStepItems()
	{
		List<QuestStepItem> children = this.CurrentQuestStepsTable.GetChildren<QuestStepItem>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Unbind();
		}
	}
}
