/*
 * Shows the empire's active quest: its type icon, its title, and the first step that is still in
 * progress. The frame is hidden when there is no journal or no active quest. The panel redraws
 * when the journal's active quest changes, when it is shown, and when a visible panel sees a
 * quest-updated event for the active quest. Clicking opens the quest screen on that quest, and
 * closing clears the journal's active quest.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class CurrentQuestPanel : GuiPlayerControllerPanel
{
    // Fields
    public QuestJournal QuestJournal { get; private set; }
    public AgeTransform Frame;
    public AgePrimitiveLabel QuestTitle;
    public AgePrimitiveImage QuestTypeIcon;
    public QuestStepItem QuestStepItem;

    // Methods
    public override void RefreshContent()
    {
        base.RefreshContent();
        // Both a missing journal and a missing active quest hide the frame.
        if (this.QuestJournal == null || this.QuestJournal.ActiveQuest == null)
        {
            this.Toggle(false);
        }
        else
        {
            this.Toggle(true);
            // The step item is unbound first, so it stays empty if no step is in progress.
            this.QuestStepItem.Unbind();
            
            QuestItem.DisplayQuestType(this.GuiService.GuiPanelHelper, this.QuestJournal.ActiveQuest, this.Empire, true, null, this.QuestTypeIcon);

            Cyrotor.Unity.Gui.GuiElement guiElement;
            // The localized GUI element title is used when one exists for the quest definition
            // name; otherwise the raw definition name is shown.
            if (this.GuiService.GuiPanelHelper.TryGetGuiElement(this.QuestJournal.ActiveQuest.QuestDefinition.Name, out guiElement))
            {
                this.QuestTitle.Text = guiElement.Title;
            }
            else
            {
                this.QuestTitle.Text = this.QuestJournal.ActiveQuest.QuestDefinition.Name;
            }
            for (int stepIndex = 0; stepIndex < this.QuestJournal.ActiveQuest.StepStates.Length; stepIndex++)
            {
                // Only the first step in the InProgress state is shown. For states [Completed,
                // InProgress, InProgress], step 1 is bound and the loop stops.
                if (this.QuestJournal.ActiveQuest.StepStates[stepIndex] == QuestState.InProgress)
                {
                    QuestStep step = this.QuestJournal.ActiveQuest.QuestDefinition.Steps[stepIndex];
                    this.QuestStepItem.Bind(this.QuestJournal.ActiveQuest, step, stepIndex, this.Empire, null);
                    this.QuestStepItem.RefreshContent();
                    break;
                }
            }
        }
    }

    public override void Bind(Empire empire)
    {
        // Rebinding to the same empire skips resubscribing and only refreshes the content.
        if (this.Empire != empire)
        {
            base.Bind(empire);
            // The journal comes from the empire's DepartmentOfInternalAffairs agency, and the
            // panel listens for changes to its active quest.
            var agency = this.Empire.GetAgency<DepartmentOfInternalAffairs>();
            if (agency != null)
            {
                this.QuestJournal = agency.QuestJournal;
            }
            if (this.QuestJournal != null)
            {
                this.QuestJournal.ActiveQuestChange += this.QuestJournal_ActiveQuestChange;
            }
        }

        this.RefreshContent();
    }

    public override void Unbind()
    {
        if (this.QuestJournal != null)
        {
            // The handler is removed before the reference is dropped, so an old journal does not
            // keep redrawing this panel.
            this.QuestJournal.ActiveQuestChange -= this.QuestJournal_ActiveQuestChange;
            this.QuestJournal = null;
        }
        base.Unbind();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        var eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            // Subscribed for the loaded game's lifetime; the matching removal is in OnUnloadGame.
            eventService.EventRaise += this.EventService_EventRaise;
        }
    }

    protected override void OnUnloadGame(IGame game)
    {
        var eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            eventService.EventRaise -= this.EventService_EventRaise;
        }

        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.RefreshContent();
    }

    private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
    {
        if (!this.AgeTransform.Visible)
        {
            return;
        }
        if (this.QuestJournal == null)
        {
            return;
        }
        var eventQuestUpdated = e.RaisedEvent as EventQuestUpdated;
        if (eventQuestUpdated != null)
        {
            // Updates to other quests are ignored; only an update to the active quest, matched by
            // GUID, causes a redraw.
            if (this.QuestJournal.ActiveQuest != null && this.QuestJournal.ActiveQuest.GUID == eventQuestUpdated.Quest.GUID)
            {
                this.RefreshContent();
            }
        }
    }

    private void OnCloseQuest(GameObject obj)
    {
        // With no active quest, RefreshContent hides the frame.
        this.QuestJournal.ActiveQuest = null;
    }

    private void OnSelectQuest(GameObject obj)
    {
        // Opens the quest screen focused on the active quest, or refreshes it if it is already
        // open.
        var screen = this.GuiService.GetGuiPanel<GameQuestScreen>();
        screen.CurrentQuest = this.QuestJournal.ActiveQuest;
        screen.ShowOrRefresh();
    }

    private void QuestJournal_ActiveQuestChange(object sender, QuestJournalChangeEventArgs e)
    {
        this.RefreshContent();
    }

    private void Toggle(bool toggle)
    {
        this.Frame.Visible = toggle;
    }
}
