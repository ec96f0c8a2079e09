/*
 * Shows a city's pending constructions as a table of queue rows and lets the owning player cancel,
 * buy out or reorder them. Bind subscribes to the construction queue, the treasury's resource
 * changes and the empire's refresh, and Unbind removes those handlers. Each of these events leads
 * to RefreshContent, which rebuilds the rows through QueueItemRefresh. Cancel, buyout and drag
 * orders set a waiting flag that blocks refreshes until OnOrderResponse clears it. While the panel
 * is shown, a per-frame coroutine reads the mouse and moves the shared QueueDragPanel through
 * arming, moving, cancelling and validating a drag.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnityEngine;

public class CityQueuePanel : GuiCollapsingPanel
{
    /// <summary>
    /// Keeps the UpdateDrag coroutine looping; OnHide clears it, so the loop ends on its next
    /// frame.
    /// </summary>
    private bool updateDrag;

    /// <summary>
    /// Table height recorded on load; each refresh resets the table to this height before the rows
    /// are rebuilt.
    /// </summary>
    private float queueTableMinHeight;

    /// <summary>
    /// Cursor position from the last frame, which UpdateDrag compares against to detect movement.
    /// </summary>
    private Vector2 previousMousePosition = Vector2.zero;

    private ReadOnlyCollection<Construction> constructions;

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    /// <summary>
    /// One list handed to every row's refresh in table order; it is cleared before each rebuild, on
    /// hide and on unbind, so each pass starts empty.
    /// </summary>
    private List<ConstructionResourceStock> previousConstructionSurplus = new List<ConstructionResourceStock>();

    /// <summary>
    /// Turn counter passed by ref through every row refresh; reset to 0 at the start of each
    /// RefreshContent.
    /// </summary>
    private int alreadyPassedTurns;

    /// <summary>
    /// True from posting an order until its response arrives; RefreshContent returns early while it
    /// is set.
    /// </summary>
    private bool isWaitingForOrderAnswer;

    /// <summary>
    /// Created from QueueItemRefresh on game load and cleared on game unload.
    /// </summary>
    private AgeTransform.RefreshTableItem<Construction> queueItemRefreshDelegate;

    public AgeTransform QueueTable;

    public AgeControlScrollView QueueScrollView;

    public Transform QueueItemPrefab;

    public City City { get; private set; }

    public ConstructionQueue ConstructionQueue { get; private set; }

    /// <summary>
    /// The setter moves the ResourcePropertyChange handler from the old treasury to the new one.
    /// Assigning null therefore detaches it, and assigning the same instance again leaves a single
    /// subscription.
    /// </summary>
    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }

        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }

            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }
        }
    }

    private bool IsOtherEmpire { get; set; }

    public void Bind(City city)
    {
        this.City = city;
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // The queue table is disabled when the city belongs to an empire other than the active
        // player's.
        this.IsOtherEmpire = (playerControllerRepositoryService.ActivePlayerController.Empire != this.City.Empire);

        this.QueueTable.Enable = !this.IsOtherEmpire;
        this.DepartmentOfTheTreasury = this.City.Empire.GetAgency<DepartmentOfTheTreasury>();
        DepartmentOfIndustry agency = this.City.Empire.GetAgency<DepartmentOfIndustry>();
        this.ConstructionQueue = agency.GetConstructionQueue(this.City);
        base.GuiService.GetGuiPanel<QueueDragPanel>().Bind(this.City);
        base.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
        // When the city has no queue, an empty read-only list keeps constructions non-null, so
        // RefreshContent can read its Count.
        if (this.ConstructionQueue != null)
        {
            this.constructions = this.ConstructionQueue.PendingConstructions;
            this.ConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
        }
        else
        {
            this.constructions = new List<Construction>().AsReadOnly();
        }

        // Unbind removes this handler through City.Empire, so City must still be set when Unbind
        // runs.
        this.City.Empire.Refreshed += this.Simulation_Refreshed;
    }

    public void Unbind()
    {
        base.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
        base.GuiService.GetGuiPanel<QueueDragPanel>().Unbind();
        this.constructions = null;
        this.previousConstructionSurplus.Clear();
        if (this.ConstructionQueue != null)
        {
            this.ConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
            this.ConstructionQueue = null;
        }

        if (this.City != null)
        {
            this.City.Empire.Refreshed -= this.Simulation_Refreshed;
            this.City = null;
        }

        this.DepartmentOfTheTreasury = null;
        // Reset to true, so an unbound panel is treated as not belonging to the player.
        this.IsOtherEmpire = true;
    }

    public override void RefreshContent()
    {
        // Skipped while an order is pending; OnOrderResponse refreshes once the answer arrives.
        if (this.isWaitingForOrderAnswer)
        {
            return;
        }

        base.RefreshContent();
        this.previousConstructionSurplus.Clear();
        this.alreadyPassedTurns = 0;
        this.QueueTable.Height = this.queueTableMinHeight;
        // Reserves one row per pending construction from the prefab, then refreshes each row
        // through the delegate. This needs Bind to have set constructions first.
        this.QueueTable.ReserveChildren(this.constructions.Count, this.QueueItemPrefab, "Construction");
        this.QueueTable.RefreshChildrenIList<Construction>(this.constructions, this.queueItemRefreshDelegate, true, false);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.previousConstructionSurplus.Clear();
        this.updateDrag = false;
        base.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.isWaitingForOrderAnswer = false;
        // Read after the base load, so the value is the table's laid-out height.
        this.queueTableMinHeight = this.QueueTable.Height;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.queueItemRefreshDelegate = this.QueueItemRefresh;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.updateDrag = true;
        // The coroutine starts on every show and stops after OnHide clears updateDrag.
        base.StartCoroutine(this.UpdateDrag());
        this.isWaitingForOrderAnswer = false;
        this.RefreshContent();
    }

    protected override void OnUnload()
    {
        this.QueueTable.DestroyAllChildren();
        base.OnUnload();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.queueItemRefreshDelegate = null;
        // Unbind runs before the rows are destroyed, so handlers are removed while City and the
        // queue are still set.
        this.Unbind();
        this.QueueTable.DestroyAllChildren();
        base.OnUnloadGame(game);
    }

    private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Re-reads the pending list because the queue's contents changed, then rebuilds the table.
        this.constructions = this.ConstructionQueue.PendingConstructions;
        this.QueueTable.ReserveChildren(this.constructions.Count, this.QueueItemPrefab, "Construction");
        this.RefreshContent();
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Only bank account changes trigger a rebuild, and only while the panel is visible.
        if (base.IsVisible && e.ResourcePropertyName == SimulationProperties.BankAccount)
        {
            this.RefreshContent();
        }
    }

    private void QueueItemRefresh(AgeTransform tableItem, Construction construction, int index)
    {
        QueueGuiItem queueGuiItem = tableItem.GetComponent<QueueGuiItem>();
        if (queueGuiItem != null)
        {
            // The surplus list and the turn counter are shared by every row in one pass;
            // RefreshContent resets both before the pass starts.
            queueGuiItem.RefreshContent(this.City, construction, this.previousConstructionSurplus, ref this.alreadyPassedTurns, index, base.GuiService, base.gameObject);
        }
    }

    private void OnCancelQueueItem(GameObject obj)
    {
        AgeControlButton button = obj.GetComponent<AgeControlButton>();
        // The construction comes from the button's data object. Anything other than a Construction
        // gives null, and then no order is posted.
        Construction construction = button.OnActivateDataObject as Construction;
        IGameService gameService = Services.GetService<IGameService>();
        Cyrotor.Unity.Game.IGame game = gameService.Game;
        IPlayerControllerRepositoryService playerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService != null && construction != null)
        {
            // Set before posting, so refreshes caused by the order's effects wait for
            // OnOrderResponse.
            this.isWaitingForOrderAnswer = true;
            OrderCancelConstruction order = new OrderCancelConstruction(this.City.Empire.Index, this.City.GUID, construction.GUID);
            Ticket ticket;
            playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
        }
    }

    private void OnBuyoutQueueItem(GameObject obj)
    {
        AgeControlButton button = obj.GetComponent<AgeControlButton>();
        Construction construction = button.OnActivateDataObject as Construction;
        DepartmentOfTheTreasury agency = this.City.Empire.GetAgency<DepartmentOfTheTreasury>();
        // The buyout cost is negated into a withdrawal amount: a cost of 120 becomes -120. The
        // treasury may adjust this amount by ref. If it reports the transfer as impossible,
        // nothing is posted.
        float amount = (float) -DepartmentOfTheTreasury.GetBuyoutCostWithBonus(this.City, construction);
        if (!agency.IsTransferOfResourcePossible(this.City.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref amount))
        {
            return;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Cyrotor.Unity.Game.IGame game = gameService.Game;
        IPlayerControllerRepositoryService playerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService != null && construction != null)
        {
            this.isWaitingForOrderAnswer = true;
            OrderBuyoutConstruction order = new OrderBuyoutConstruction(this.City.Empire.Index, this.City.GUID, construction.GUID);
            Ticket ticket;
            playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
        }
    }

    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        // Shared response handler for cancel, buyout and drag validation: it ends the wait,
        // re-enables the table for the player's own city and rebuilds the table.
        this.isWaitingForOrderAnswer = false;
        this.QueueTable.Enable = !this.IsOtherEmpire;
        this.RefreshContent();
    }

    private IEnumerator UpdateDrag()
    {
        while (this.updateDrag)
        {
            // With no drag in progress, a left-button press on a control inside a queue row arms a
            // drag for that row. The row is found by walking up from the active control through
            // its parents.
            if (base.GuiService.GetGuiPanel<QueueDragPanel>().DragStatus == QueueDragStatus.NONE)
            {
                if (Input.GetMouseButtonDown(0) && AgeManager.Instance.ActiveControl != null)
                {
                    AgeTransform ageTransform = AgeManager.Instance.ActiveControl.AgeTransform;
                    while (ageTransform != null)
                    {
                        QueueGuiItem queueGuiItem = ageTransform.GetComponent<QueueGuiItem>();
                        if (queueGuiItem != null)
                        {
                            base.GuiService.GetGuiPanel<QueueDragPanel>().Arm(queueGuiItem);
                            break;
                        }

                        ageTransform = ageTransform.GetParent();
                    }
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // Releasing while the status is still ARMED cancels the drag instead of validating
                // it.
                if (base.GuiService.GetGuiPanel<QueueDragPanel>().DragStatus == QueueDragStatus.ARMED)
                {
                    base.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
                }
                else
                {
                    // Rank defaults to the queue length, so a drop outside any row targets the end
                    // of the queue. With Length 4 and no row under the cursor, the rank is 4. A
                    // row under the cursor supplies its own Rank instead.
                    int rank = 0;
                    if (this.ConstructionQueue != null)
                    {
                        rank = this.ConstructionQueue.Length;
                    }

                    if (AgeManager.Instance.ActiveControl != null)
                    {
                        AgeTransform ageTransform = AgeManager.Instance.ActiveControl.AgeTransform;
                        Rect rect = default(Rect);
                        ageTransform.ComputeGlobalPosition(ref rect);
                        while (ageTransform != null)
                        {
                            QueueGuiItem queueGuiItem = ageTransform.GetComponent<QueueGuiItem>();
                            if (queueGuiItem != null)
                            {
                                rank = queueGuiItem.Rank;
                                break;
                            }

                            ageTransform = ageTransform.GetParent();
                        }
                    }

                    base.GuiService.GetGuiPanel<QueueDragPanel>().ValidateDrag(this.QueueTable, rank, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
                }
            }
            else if (this.previousMousePosition.x != AgeManager.Instance.Cursor.x || this.previousMousePosition.y != AgeManager.Instance.Cursor.y)
            {
                Rect scrollViewRect = default(Rect);
                this.QueueScrollView.AgeTransform.ComputeGlobalPosition(ref scrollViewRect);
                if (!scrollViewRect.Contains(AgeManager.Instance.Cursor))
                {
                    base.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
                }
                else
                {
                    base.GuiService.GetGuiPanel<QueueDragPanel>().Moving();
                }
            }

            // Updated every frame, so movement is measured frame to frame.
            this.previousMousePosition = AgeManager.Instance.Cursor;
            yield return null;
        }
    }

    private void Simulation_Refreshed(object sender)
    {
        // An empire refresh rebuilds the table, unless an order is still pending.
        this.RefreshContent();
    }
}
