/*
 * Abstract base for panels that show a garrison's hero and offer to assign, unassign or heal that
 * hero. Bind stores the garrison, wraps its hero for the HeroCard, attaches the empire's treasury,
 * and records whether the garrison belongs to another empire than the active player. Property
 * setters move handlers between objects: garrison hero and encounter changes, hero refreshes and
 * bank-account changes all lead to RefreshContent or RefreshButtons. Button states depend on
 * ownership, the hero's lock and wounds, the heal cost and encounters, and orders go through the
 * active player controller with a refresh when they answer. Subclasses supply CheckLeaderAbility.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public abstract class LeaderBasePanel : GuiPanel
{
    // Fields
    public HeroCard HeroCard;
    public AgeControlButton AssignmentButton;
    public AgePrimitiveLabel AssignmentLabel;
    public AgeControlButton HealButton;
    public AgePrimitiveLabel HealPriceLabel;

    /// <summary>
    /// Backing fields for properties whose setters move event handlers; assign them only through
    /// those properties.
    /// </summary>
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private IGarrison garrison;
    private Unit hero;
    private GuiHero guiHero;              

    // Methods
    protected LeaderBasePanel()
    {
    }

    public virtual void Bind(IGarrison garrison)
    {
        // A previous garrison is unbound first, so its hero, treasury and handlers are released
        // before the new ones are attached.
        if (this.Garrison != null)
        {
            this.Unbind();
        }
        this.Garrison = garrison;
        if (this.Garrison.Hero != null)
        {
            this.BindHero(this.Garrison.Hero);
        }
        this.DepartmentOfTheTreasury = this.Garrison.Empire.GetAgency<DepartmentOfTheTreasury>();
        var gameService = Services.GetService<IGameService>();
        var playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // True when the active player does not own the garrison. The assign and heal buttons are
        // hidden in that case, and the inspection button is disabled below.
        this.IsOtherEmpire = playerControllerRepositoryService.ActivePlayerController.Empire != this.Garrison.Empire;
        if (this.HeroCard.HeroInspectionButton != null)
        {
            this.HeroCard.HeroInspectionButton.AgeTransform.Enable = !this.IsOtherEmpire;
        }
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        this.HeroCard.RefreshContent();
        this.RefreshButtons();
        if (this.GuiHero != null)
        {
            // Each refresh sets the portrait tooltip again, to the hero's title and its GuiHero
            // data.
            AgeTooltip tooltip = this.HeroCard.HeroPortrait.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                tooltip.Class = "Unit";
                tooltip.ClientData = this.GuiHero;
                tooltip.Content = this.GuiHero.Title;
            }
        }
    }

    public virtual void Unbind()
    {
        AgeTooltip tooltip = this.HeroCard.HeroPortrait.AgeTransform.AgeTooltip;
        if (tooltip != null)
        {
            tooltip.ClientData = null;
        }
        // Resets to true, so an unbound panel acts as if the garrison were foreign.
        this.IsOtherEmpire = true;
        this.DepartmentOfTheTreasury = null;
        this.UnbindHero();
        this.Garrison = null;
    }

    protected virtual void RefreshButtons()
    {
        this.RefreshAssignButton();
        this.RefreshHealButton();
        // An encounter overrides both buttons: they are disabled after their normal refresh,
        // whatever that refresh decided.
        if (this.Garrison.IsInEncounter)
        {
            this.AssignmentButton.AgeTransform.Enable = false;
            this.HealButton.AgeTransform.Enable = false;
        }
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
    }

    protected override void OnUnloadGame(IGame game)
    {
        base.OnUnloadGame(game);
    }

    protected abstract bool CheckLeaderAbility(Unit unit);

    private void BindHero(Unit hero)
    {
        // Hero must be set before GuiHero, because the GuiHero setter builds its wrapper from the
        // hero field.
        this.Hero = hero;
        this.GuiHero = new GuiHero(hero);
        this.HeroCard.Bind(this.guiHero, null);
    }

    private void UnbindHero()
    {
        this.HeroCard.Unbind();
        this.GuiHero = null;
        this.Hero = null;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        if (this.IsVisible && e.ResourcePropertyName == SimulationProperties.BankAccount)
        {
            this.RefreshButtons();
        }
    }

    private void Garrison_HeroChange(object sender, EventArgs e)
    {
        // On a hero change, the old hero is released before the garrison's current hero, if any,
        // is bound, and the panel redraws even when hidden.
        if (this.Hero != null)
        {
            this.UnbindHero();
        }
        if (this.Garrison.Hero != null)
        {
            this.BindHero(this.Garrison.Hero);
        }
        this.RefreshContent();
    }

    private void Garrison_EncounterChange(object sender, EventArgs e)
    {
        if (this.IsVisible)
        {
            this.RefreshContent();
        }
    }

    private void Hero_Refreshed(object sender)
    {
        if (this.IsVisible)
        {
            this.RefreshContent();
        }
    }

    private void OnAssignHeroCB(GameObject obj)
    {
        // Opens the hero selection modal with this panel's game object.
        this.GuiService.Show(typeof(HeroSelectionModalPanel), new object[] { base.gameObject });
    }

    private void OnUnassignHeroCB(GameObject obj)
    {
        // Unassigning only happens after the player confirms with OK.
        MessagePanel.Instance.Show("%HeroUnassignConfirmation", string.Empty, MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(OnUnassignHeroResult), MessagePanelType.IMPORTANT);
    }

    private void OnUnassignHeroResult(object sender, MessagePanelResultEventArgs e)
    {
        if (e.Result == MessagePanelResult.Ok)
        {
            // The order names the hero's empire and GUID, with GameEntityGUID.Zero as the new
            // assignment.
            var order = new OrderChangeHeroAssignment(this.Hero.Garrison.Empire.Index, this.Hero.GUID, GameEntityGUID.Zero);
            var gameService = Services.GetService<IGameService>();
            var playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            Ticket ticket;
            playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
        }
        // Redraws right away whether the player chose OK or Cancel. OnOrderResponse redraws again
        // once the order is answered.
        this.RefreshContent();
    }

    private void OnHealHeroCB(GameObject obj)
    {
        // Repeats RefreshHealButton's checks, so a stale click does nothing when the hero is
        // missing, not wounded, or cannot be healed with dust.
        if (this.Hero == null || !this.Hero.IsWounded() || !this.Hero.CheckUnitAbility(UnitAbility.UnitAbilityHealableWithDust, -1))
        {
            return;
        }
        var unitGuids = new Unit[] { this.Hero };
        var orderHealUnits = new OrderHealUnits(this.Garrison.Empire.Index, unitGuids);
        Ticket ticket;
        var service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        service.ActivePlayerController.PostOrder(orderHealUnits, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
    }

    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        this.RefreshContent();
    }

    private void RefreshAssignButton()
    {
        if (this.AssignmentButton == null || this.AssignmentLabel == null)
        {
            return;
        }
        // The button only appears for the player's own garrison. It is enabled by default and then
        // narrowed below.
        this.AssignmentButton.AgeTransform.Visible = !this.IsOtherEmpire;
        this.AssignmentButton.AgeTransform.Enable = true;
        if (this.Hero != null)
        {
            this.AssignmentButton.OnActivateMethod = "OnUnassignHeroCB";
            this.AssignmentLabel.Text = "%HeroUnassignTitle";
            // A hero locked by DepartmentOfEducation cannot be unassigned yet; the tooltip then
            // explains how long remains.
            this.AssignmentButton.AgeTransform.Enable = !DepartmentOfEducation.IsLocked(this.Hero);
            if (this.AssignmentButton.AgeTransform.Enable)
            {
                this.AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroUnassignDescription";
            }
            else
            {
                int remainingTurns = DepartmentOfEducation.LockedRemainingTurns(this.Hero);
                // More than one remaining turn uses the plural format, so 3 turns gives the plural
                // text with "3"; 1 or 0 turns uses the single format.
                if (remainingTurns > 1)
                {
                    this.AssignmentButton.AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%HeroUnassignImpossibleFormatPlural"), remainingTurns.ToString());
                }
                else
                {
                    this.AssignmentButton.AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%HeroUnassignImpossibleFormatSingle"), remainingTurns.ToString());
                }
            }
        }
        else
        {
            // Without a hero, the same button switches its callback to opening the assignment
            // modal.
            this.AssignmentButton.OnActivateMethod = "OnAssignHeroCB";
            this.AssignmentLabel.Text = "%HeroAssignTitle";
            this.AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroAssignDescription";
        }
    }

    private void RefreshHealButton()
    {
        // Hidden and disabled unless every condition below holds: own empire, a hero present, the
        // hero wounded, and able to be healed with dust.
        this.HealButton.AgeTransform.Visible = false;
        this.HealButton.AgeTransform.Enable = false;
        if (!this.IsOtherEmpire && this.Hero != null && this.Hero.IsWounded() && this.Hero.CheckUnitAbility(UnitAbility.UnitAbilityHealableWithDust, -1))
        {
            StringBuilder sb = new StringBuilder();
            var unitArray = new Unit[] { this.Hero };
            // The heal cost is asked for the hero alone, as a one-unit array.
            var garrisonImprovementCost = this.DepartmentOfTheTreasury.GetUnitHealCost(unitArray);
            // The formatted cost goes into sb for the tooltip, and the label also shows the
            // formatted cost.
            AgeUtils.CleanLine(GuiFormater.FormatCost(this.Garrison.Empire, garrisonImprovementCost, false, 0), ref sb);
            this.HealPriceLabel.Text = GuiFormater.FormatCost(this.Garrison.Empire, garrisonImprovementCost, false, 0);
            this.HealButton.AgeTransform.Visible = true;
            // When the cost cannot be afforded, the button stays visible but disabled, with a
            // tooltip explaining why.
            if (this.DepartmentOfTheTreasury.CanAfford(garrisonImprovementCost))
            {
                this.HealButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroHealDescription") + " : " + sb;
                this.HealButton.AgeTransform.Enable = true;
            }
            else
            {
                this.HealButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroHealCannotAffordDescription") + " : " + sb;
            }
        }
    }

    // Properties
    public IGarrison Garrison
    {
        get
        {
            return this.garrison;
        }
        // Moves the hero-change and encounter-change handlers from the previous garrison to the
        // new one.
        private set
        {
            if (this.garrison != null)
            {
                this.garrison.HeroChange -= new EventHandler<HeroChangeEventArgs>(this.Garrison_HeroChange);
                this.garrison.EncounterChange -= new EventHandler<EventArgs>(this.Garrison_EncounterChange);
            }
            this.garrison = value;
            if (this.garrison != null)
            {
                this.garrison.HeroChange += new EventHandler<HeroChangeEventArgs>(this.Garrison_HeroChange);
                this.garrison.EncounterChange += new EventHandler<EventArgs>(this.Garrison_EncounterChange);
            }
        }
    }

    public Unit Hero
    {
        get
        {
            return this.hero;
        }
        // Moves the Refreshed handler to the new hero, so a visible panel redraws when the hero's
        // properties change.
        private set
        {
            if (this.hero != null)
            {
                this.hero.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Hero_Refreshed);
            }
            this.hero = value;
            if (this.hero != null)
            {
                this.hero.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Hero_Refreshed);
            }
        }
    }

    public GuiHero GuiHero
    {
        get
        {
            return this.guiHero;
        }
        // A non-null value is replaced with a new GuiHero built from the hero field, so the stored
        // wrapper always reflects the current hero.
        private set
        {
            if (this.guiHero != null)
            {
                this.guiHero = null;
            }
            this.guiHero = value;
            if (this.guiHero != null)
            {
                this.guiHero = new GuiHero(this.hero);
            }
        }
    }

    protected bool IsOtherEmpire { get; set; }

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        // Moves the resource handler to the new treasury; bank-account changes then refresh the
        // buttons while the panel is visible.
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
            }
            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
            }
        }
    }
}
