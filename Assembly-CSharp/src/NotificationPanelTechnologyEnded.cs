/*
 * Shows a notification that lists research just completed by the active empire and the next item
 * in its research queue, with buttons that open the research screen. OnLoadGame fetches the player
 * controller repository and builds the row delegate, and RefreshContent (run from OnShow) relies
 * on both, so it needs a loaded game; OnUnloadGame clears them again. RefreshContent fills one
 * table row per completed constructible through RefreshCompletedResearch. It then shows either the
 * queued technology or the "nothing" label and stores the queued element's name on the next
 * button, where the click handler reads it back.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelTechnologyEnded : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;

	public AgeTransform ResearchCompleteTable;

	public Transform ResearchCompletePrefab;

	public AgePrimitiveImage ResearchNextIcon;

	public AgePrimitiveLabel ResearchNextTitle;

	public AgePrimitiveLabel ResearchNextNothing;

	public AgeControlButton NextButton;

	private IPlayerControllerRepositoryService playerControllerRepository;

	private AgeTransform.RefreshTableItem<ConstructibleElement> refreshCompletedResearchDelegate;

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			base.SetHeader();
			GuiNotificationTechnologyEnded guiNotificationTechnologyEnded = this.guiNotification as GuiNotificationTechnologyEnded;
			// The height is zeroed before rows are reserved; the rows are laid out again by
			// ArrangeChildren once both sections are updated.
			this.ResearchCompleteTable.Height = 0f;
			// One child is reserved from the prefab per completed constructible, so three
			// constructibles give three "Item" rows.
			this.ResearchCompleteTable.ReserveChildren(guiNotificationTechnologyEnded.Constructibles.Count, this.ResearchCompletePrefab, "Item");
			this.ResearchCompleteTable.RefreshChildrenIList<ConstructibleElement>(guiNotificationTechnologyEnded.Constructibles, this.refreshCompletedResearchDelegate, true, false);
			Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
			DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
			// Peek reads the head of the queue without removing it; a null result means nothing is
			// queued and selects the else branch.
			Construction construction = departmentOfScience.ResearchQueue.Peek();
			bool hasQueuedResearch = construction != null;
			if (hasQueuedResearch)
			{
				TechnologyDefinition technologyDefinition = construction.ConstructibleElement as TechnologyDefinition;
				// When the queued element is not a technology, title, icon and tooltip keep what
				// an earlier refresh set, yet are still made visible below.
				if (technologyDefinition != null)
				{
					this.ResearchNextTitle.Text = DepartmentOfScience.GetTechnologyTitle(technologyDefinition);
					this.ResearchNextIcon.Image = DepartmentOfScience.GetTechnologyImage(technologyDefinition, GuiPanel.IconSize.Small);
					DepartmentOfScience.BuildTechnologyTooltip(technologyDefinition, empire, this.ResearchNextTitle.AgeTransform.AgeTooltip);
					// The icon shows the same tooltip content that was built on the title.
					this.ResearchNextIcon.AgeTransform.AgeTooltip.Copy(this.ResearchNextTitle.AgeTransform.AgeTooltip);
				}
				this.ResearchNextTitle.AgeTransform.Visible = true;
				this.ResearchNextIcon.AgeTransform.Visible = true;
				this.ResearchNextNothing.AgeTransform.Visible = false;
				// The element name becomes the button's payload, which OnNextTechnologyClickCB
				// passes to the research screen.
				this.NextButton.OnActivateData = construction.ConstructibleElement.Name;
			}
			else
			{
				this.ResearchNextTitle.AgeTransform.Visible = false;
				this.ResearchNextIcon.AgeTransform.Visible = false;
				this.ResearchNextNothing.AgeTransform.Visible = true;
				// An empty payload makes OnNextTechnologyClickCB open the research screen with no
				// parameters.
				this.NextButton.OnActivateData = string.Empty;
			}
			this.ResearchCompleteTable.ArrangeChildren();
			this.ContentScrollView.ResetUp();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameService gameService = Services.GetService<IGameService>();
		this.playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// The delegate is built once per game load and reused by every refresh.
		this.refreshCompletedResearchDelegate = new AgeTransform.RefreshTableItem<ConstructibleElement>(this.RefreshCompletedResearch);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Both are cleared so nothing from the unloaded game is kept by this panel.
		this.playerControllerRepository = null;
		this.refreshCompletedResearchDelegate = null;
		base.OnUnloadGame(game);
	}

	private void OnTechnologyEndedClickCB(GameObject obj)
	{
		// This panel hides first, then the research screen is shown or refreshed with the clicked
		// button's payload as its only parameter.
		this.Hide(false);
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		base.GuiService.GetGuiPanel<GameResearchScreen>().ShowOrRefresh(new object[]
		{
			button.OnActivateData
		});
	}

	private void OnNextTechnologyClickCB(GameObject obj)
	{
		this.Hide(false);
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		// A null or empty payload sends an empty parameter array instead of an empty name.
		if (!string.IsNullOrEmpty(button.OnActivateData))
		{
			base.GuiService.GetGuiPanel<GameResearchScreen>().ShowOrRefresh(new object[]
			{
				button.OnActivateData
			});
		}
		else
		{
			base.GuiService.GetGuiPanel<GameResearchScreen>().ShowOrRefresh(new object[0]);
		}
	}

	/// <summary>
	/// Row callback run by RefreshChildrenIList for each constructible; the line gets the
	/// constructible, the active empire, this panel's game object and that empire's science agency.
	/// </summary>
	private void RefreshCompletedResearch(AgeTransform tableitem, ConstructibleElement constructible, int index)
	{
		TechnologyEndedLine technologyEndedLine = tableitem.GetComponent<TechnologyEndedLine>();
		technologyEndedLine.RefreshContent(constructible, this.playerControllerRepository.ActivePlayerController.Empire as Empire, base.gameObject, this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfScience>());
	}
}
