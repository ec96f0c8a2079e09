/*
 * Shows one army's units and its stats: name, health, vision, movement, and a unit count against
 * the maximum slots. Bind hands the army to the UnitListPanel base and builds a pathfinding
 * context from its movement values. The Army property keeps a WorldPositionChange subscription on
 * whichever army is bound, so any move redraws the panel. Game services are fetched in OnLoadGame
 * and released in OnUnloadGame. The transfer button switches the world cursor to a placement
 * cursor that carries the selected units.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using UnityEngine;

public partial class ArmyContentPanel : UnitListPanel
{
    // Fields
    public AgeTransform TransferButton;
    /// <summary>
    /// Backing field for Army; assign it only through the property so the WorldPositionChange
    /// handler is moved along with it.
    /// </summary>
    private Army army;
    private IWorldPositionningService worldPositionningService;
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private IPathfindingService pathfindingService;
    private PathfindingContext pathfindingContext;
    private Cyrotor.Unity.View.ICursorService cursorService;
    public AgePrimitiveLabel ArmyName;
    public AgePrimitiveLabel ArmyHealth;
    public AgePrimitiveLabel ArmyMove;
    public AgePrimitiveLabel ArmyVision;

    // Methods
    public void Bind(Army army)
    {
        // The base binding runs first. Army is assigned after it, so the subscription only exists
        // once the base panel holds the same army.
        base.Bind(army, null);
        this.Army = army;
        this.TransferButton.Visible = false;
        // The context takes the army's Movement and MaximumMovement at bind time, so later
        // movement changes are not reflected in it.
        this.pathfindingContext = new PathfindingContext(this.Army.GUID, this.Army.Empire, this.selectedUnits, this.Army.GetPropertyValue(SimulationProperties.Movement), this.Army.GetPropertyValue(SimulationProperties.MaximumMovement));
    }

    public override void RefreshContent()
    {
        // Nothing is drawn until the base panel holds a garrison, and an army whose GUID is no
        // longer valid is skipped too.
        if (this.Garrison != null)
        {
            if (!this.Army.GUID.IsValid)
            {
                return;
            }
            base.RefreshContent();
            // Units are selected automatically only for the player's own army outside an
            // encounter, so the transfer and action checks start with the whole army.
            if (!this.IsOtherEmpire && !this.Army.IsInEncounter)
            {
                this.SelectAll();
            }
            int standardUnitCount = this.Army.StandardUnits.Count;
            int maxUnitCount = this.Army.MaximumUnitSlot;
            // A count of 0 or 1 uses the single format, anything higher the plural one. For 3
            // standard units out of 6 slots, $Number becomes "3" and $Max becomes "6".
            this.Title.Text = ((standardUnitCount <= 1) ? AgeLocalizer.Instance.LocalizeString("%ArmyUnitsFormatSingle") : AgeLocalizer.Instance.LocalizeString("%ArmyUnitsFormatPlural")).Replace("$Number", standardUnitCount.ToString()).Replace("$Max", maxUnitCount.ToString());
            this.ArmyName.Text = this.Army.LocalizedName;
            this.ArmyHealth.Text = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.Health), false, true, false, 1);
            this.ArmyVision.Text = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.VisionRange), false, false, false, 1);
            string currentMovement = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.Movement), false, false, false, 1);
            string maximumMovement = GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.MaximumMovement), false, false, false, 1);
            // Shown as "current/max", e.g. "2/4".
            this.ArmyMove.Text = currentMovement + "/" + maximumMovement;
        }
    }

    public override void Unbind()
    {
        base.Unbind();
        // Clearing Army through its property also removes the WorldPositionChange handler.
        this.pathfindingContext = null;
        this.Army = null;
    }

    private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
    {
        this.RefreshContent();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // The transfer button starts hidden; Bind hides it again for each army.
        this.TransferButton.Visible = false;
        this.pathfindingService = base.Game.Services.GetService<IPathfindingService>();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
        this.gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
        // The cursor service comes from the framework-wide registry, not from the game's services.
        this.cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        this.worldPositionningService = null;
        this.gameEntityRepositoryService = null;
        this.cursorService = null;
        this.pathfindingService = null;
        base.OnUnloadGame(game);
    }

    protected override void RefreshButtons()
    {
        base.RefreshButtons();
        if (this.TransferButton != null)
        {
            // Enabled only when CanTransferUnitsAndExplain accepts the current selection. The
            // button is re-evaluated each time the buttons refresh.
            this.TransferButton.Enable = this.CanTransferUnitsAndExplain();
        }
    }

    private void OnTransferCB(GameObject obj)
    {
        // The current cursor is backed up before it is replaced, so the placement cursor can hand
        // control back.
        this.cursorService.Backup();
        // The placement cursor receives the army, a null second argument, and a snapshot array of
        // the selected units.
        this.cursorService.ChangeCursor(typeof(TransferUnitWorldPlacementCursor), new object[] { this.Army, null, this.selectedUnits.ToArray() });
    }

    // Properties
    public Army Army
    {
        get
        {
            return this.army;
        }
        private set
        {
            // Detach from the old army before replacing it, so a stale army cannot keep refreshing
            // this panel.
            if (this.army != null)
            {
                this.Army.WorldPositionChange -= new EventHandler<ArmyWorldPositionChangeEventArgs>(this.Army_WorldPositionChange);
            }
            this.army = value;
            if (this.army != null)
            {
                this.Army.WorldPositionChange += new EventHandler<ArmyWorldPositionChangeEventArgs>(this.Army_WorldPositionChange);
            }
        }
    }
}
