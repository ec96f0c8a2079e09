/*
 * Displays one battle unit as a card: a faction-tinted frame, a foreground overlay that clears
 * once the unit is ready to play, four feature sub-panels stacked into a computed height, and, for
 * units of the active player's empire, three mutually exclusive strategy toggles. Bind sets
 * WorldBattleUnit, whose setter moves the health, defense and death subscriptions, and builds a
 * GuiUnit from the unit's current snapshot. The sub-panels receive that GuiUnit when the card is
 * shown, so Bind must run before Show. OnLoad finds and loads the sub-panels, and OnLoadGame
 * fetches the player controller service that ownership checks and strategy orders depend on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleUnitCard : GuiPanel
{

    public AgePrimitiveImage FactionColorFrameImage;

    public AgePrimitiveImage ForegroundImage;

    public AgeTransform StrategiesContainer;

    public AgeControlToggle OffensiveToggle;

    public AgeControlToggle DefensiveToggle;

    public AgeControlToggle HoldPositionToggle;

    /// <summary>
    /// Plays the signed health difference each time the bound unit's health changes.
    /// </summary>
    public HealthChangeAnimation HealthChangeAnimation;

    /// <summary>
    /// Its StartX is negated by SetRightSide to mirror the card.
    /// </summary>
    public AgeModifierPosition PositionModifier;

    private PanelFeatureHeader panelFeatureHeader;

    private PanelFeatureAttributes panelFeatureAttributes;

    private PanelFeatureCapacities panelFeatureCapacities;

    private PanelFeatureExperience panelFeatureExperience;

    private WorldBattleUnit worldBattleUnit;

    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    public WorldBattleUnit WorldBattleUnit
    {
        get
        {
            return this.worldBattleUnit;
        }
        private set
        {
            // The old unit is unsubscribed before the new one is stored, so a reused card never
            // reacts to events from a unit it no longer shows. Assigning null, as Unbind does,
            // just removes the handlers.
            if (this.worldBattleUnit != null)
            {
                this.worldBattleUnit.HealthChanged -= new EventHandler<WorldBattleUnitDataChangedEventArgs>(this.WorldBattleUnit_HealthChanged);
                this.worldBattleUnit.DefenseChanged -= new EventHandler<WorldBattleUnitDataChangedEventArgs>(this.WorldBattleUnit_DefenseChanged);
                this.worldBattleUnit.UnitDie -= new EventHandler<WorldBattleUnitDieEventArgs>(this.WorldBattleUnit_UnitDie);
            }
            this.worldBattleUnit = value;
            if (this.worldBattleUnit != null)
            {
                this.worldBattleUnit.HealthChanged += new EventHandler<WorldBattleUnitDataChangedEventArgs>(this.WorldBattleUnit_HealthChanged);
                this.worldBattleUnit.DefenseChanged += new EventHandler<WorldBattleUnitDataChangedEventArgs>(this.WorldBattleUnit_DefenseChanged);
                this.worldBattleUnit.UnitDie += new EventHandler<WorldBattleUnitDieEventArgs>(this.WorldBattleUnit_UnitDie);
            }
        }
    }

    private GuiUnit GuiUnit { get; set; }

    public void Bind(WorldBattleUnit worldBattleUnit)
    {
        if (this.WorldBattleUnit != null)
        {
            this.Unbind();
        }
        this.WorldBattleUnit = worldBattleUnit;
        // The GuiUnit is built once, from the snapshot at bind time, and is what the sub-panels
        // display.
        this.GuiUnit = new GuiUnit(worldBattleUnit.EncounterUnit.UnitCurrentSnapshot, null);
        // White is the fallback when the unit has no empire. The frame always uses half alpha; for
        // example, a pure red empire gives (1, 0, 0, 0.5).
        Color white = Color.white;
        if (this.GuiUnit.Empire != null)
        {
            white = this.GuiUnit.Empire.Color;
        }
        this.FactionColorFrameImage.TintColor = new Color(white.r, white.g, white.b, 0.5f);
        // Relies on playerControllerRepositoryService, which is set in OnLoadGame, so Bind needs a
        // loaded game.
        if (this.IsControlledByPlayer())
        {
            this.StrategiesContainer.Visible = true;
            // The toggles are clickable only while the battle is in progress and in its targeting
            // phase; otherwise they still show the current strategy but are disabled.
            bool canChangeStrategy = this.WorldBattleUnit.WorldEncounter.Encounter.EncounterState == EncounterState.BattleIsInProgress && this.WorldBattleUnit.WorldEncounter.Encounter.IsInTargetingPhase();
            this.OffensiveToggle.AgeTransform.Enable = canChangeStrategy;
            this.DefensiveToggle.AgeTransform.Enable = canChangeStrategy;
            this.HoldPositionToggle.AgeTransform.Enable = canChangeStrategy;
            // Each toggle is on only if the strategy matches its name exactly, so an unrecognized
            // strategy leaves all three off.
            this.OffensiveToggle.State = (this.WorldBattleUnit.EncounterUnit.Strategy == "BattleTargetingStrategyOffense");
            this.DefensiveToggle.State = (this.WorldBattleUnit.EncounterUnit.Strategy == "BattleTargetingStrategyDefense");
            this.HoldPositionToggle.State = (this.WorldBattleUnit.EncounterUnit.Strategy == "BattleTargetingStrategyHoldPosition");
            return;
        }
        this.StrategiesContainer.Visible = false;
    }

    public void Unbind()
    {
        this.GuiUnit = null;
        this.WorldBattleUnit = null;
    }

    public override void RefreshContent()
    {
        // Health, defense and death events can arrive while the card is hidden; a hidden card
        // skips the work here.
        if (!base.IsVisible)
        {
            return;
        }
        base.RefreshContent();
        // The overlay is fully opaque until the unit is ready to play, then becomes fully
        // transparent.
        if (this.WorldBattleUnit.IsReadyToPlay)
        {
            this.ForegroundImage.AgeTransform.Alpha = 0f;
        }
        else
        {
            this.ForegroundImage.AgeTransform.Alpha = 1f;
        }
        // The gap is 2 units scaled by the UI upscale factor. The experience panel is placed one
        // gap below the capacities panel.
        float gap = 2f * AgeUtils.CurrentUpscaleFactor();
        this.panelFeatureExperience.AgeTransform.Y = this.panelFeatureCapacities.AgeTransform.Y + this.panelFeatureCapacities.AgeTransform.Height + gap;
        // Card height is the four panel heights plus three gaps. For example, heights 40, 60, 30
        // and 20 at factor 1 give 156; visible strategies add their own height plus one more gap.
        base.AgeTransform.Height = this.panelFeatureHeader.AgeTransform.Height + this.panelFeatureAttributes.AgeTransform.Height + this.panelFeatureCapacities.AgeTransform.Height + this.panelFeatureExperience.AgeTransform.Height + 3f * gap;
        if (this.StrategiesContainer.Visible)
        {
            base.AgeTransform.Height += this.StrategiesContainer.Height + gap;
        }
    }

    /// <summary>
    /// Mirrors the card for the right-hand side by flipping the sign of the start offset and
    /// attaching the health animation on the left. A second call flips StartX back but leaves the
    /// left attachment.
    /// </summary>
    public void SetRightSide()
    {
        this.PositionModifier.StartX = -this.PositionModifier.StartX;
        this.HealthChangeAnimation.AgeTransform.AttachRight = false;
        this.HealthChangeAnimation.AgeTransform.AttachLeft = true;
    }

    protected override System.Collections.IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Each sub-panel gets " " and the GuiUnit, so GuiUnit must already be set by Bind.
        this.panelFeatureHeader.Show(new object[]
        {
            " ",
            this.GuiUnit
        });
        this.panelFeatureAttributes.Show(new object[]
        {
            " ",
            this.GuiUnit
        });
        this.panelFeatureCapacities.Show(new object[]
        {
            " ",
            this.GuiUnit
        });
        this.panelFeatureExperience.Show(new object[]
        {
            " ",
            this.GuiUnit
        });
        // Hides any animation left from a previous showing, then refreshes so the height is
        // computed after the sub-panels are shown.
        this.HealthChangeAnimation.Hide();
        this.RefreshContent();
        yield break;
    }

    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        this.HealthChangeAnimation.Hide();
        this.panelFeatureHeader.Hide(instant);
        this.panelFeatureAttributes.Hide(instant);
        this.panelFeatureCapacities.Hide(instant);
        this.panelFeatureExperience.Hide(instant);
        yield return base.OnHide(instant);
        yield break;
    }

    protected override System.Collections.IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // The service is looked up on every game load and cleared in OnUnloadGame.
        Cyrotor.Unity.Game.IGameService service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        this.playerControllerRepositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
        yield break;
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }

    protected override System.Collections.IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.panelFeatureHeader = base.GetComponentInChildren<PanelFeatureHeader>();
        this.panelFeatureAttributes = base.GetComponentInChildren<PanelFeatureAttributes>();
        this.panelFeatureCapacities = base.GetComponentInChildren<PanelFeatureCapacities>();
        this.panelFeatureExperience = base.GetComponentInChildren<PanelFeatureExperience>();
        // The attributes class is forced before Load, so the panel loads with that class.
        this.panelFeatureAttributes.ForceAttributesClass("ClassUnitBattlefield");
        this.panelFeatureHeader.Load();
        this.panelFeatureAttributes.Load();
        this.panelFeatureCapacities.Load();
        this.panelFeatureExperience.Load();
        yield break;
    }

    protected override void OnUnload()
    {
        this.panelFeatureHeader = null;
        this.panelFeatureAttributes = null;
        this.panelFeatureCapacities = null;
        this.panelFeatureExperience = null;
        base.OnUnload();
    }

    private bool IsControlledByPlayer()
    {
        // Compares the unit's empire with the active player controller's empire.
        return this.WorldBattleUnit.EncounterUnit.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire;
    }

    /// <summary>
    /// The toggle states are set locally at once, keeping exactly one toggle on, before the order
    /// is sent.
    /// </summary>
    private void OnToggleOffensiveCB(GameObject obj)
    {
        this.OffensiveToggle.State = true;
        this.DefensiveToggle.State = false;
        this.HoldPositionToggle.State = false;
        this.ChangeUnitStrategy("BattleTargetingStrategyOffense");
    }

    private void OnToggleDefensiveCB(GameObject obj)
    {
        this.OffensiveToggle.State = false;
        this.DefensiveToggle.State = true;
        this.HoldPositionToggle.State = false;
        this.ChangeUnitStrategy("BattleTargetingStrategyDefense");
    }

    private void OnToggleHoldPositionCB(GameObject obj)
    {
        this.OffensiveToggle.State = false;
        this.DefensiveToggle.State = false;
        this.HoldPositionToggle.State = true;
        this.ChangeUnitStrategy("BattleTargetingStrategyHoldPosition");
    }

    private void ChangeUnitStrategy(Cyrotor.StaticString strategy)
    {
        // No order is posted when the unit already uses the requested strategy, so clicking the
        // active toggle again sends nothing.
        if (this.WorldBattleUnit.EncounterUnit.Strategy != strategy)
        {
            // The order identifies the encounter, the contender and the unit by GUID, and the
            // active player controller posts it.
            OrderChangeUnitStrategy order = new OrderChangeUnitStrategy(this.WorldBattleUnit.WorldEncounter.Encounter.GUID, this.WorldBattleUnit.EncounterUnit.Contender.GUID, this.WorldBattleUnit.Unit.GUID, strategy);
            this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        }
    }

    private void WorldBattleUnit_HealthChanged(object sender, WorldBattleUnitDataChangedEventArgs e)
    {
        // The difference is handed to the animation before the refresh redraws the card.
        this.HealthChangeAnimation.Show(e.DiffValue);
        this.RefreshContent();
    }

    private void WorldBattleUnit_DefenseChanged(object sender, WorldBattleUnitDataChangedEventArgs e)
    {
        this.RefreshContent();
    }

    private void WorldBattleUnit_UnitDie(object sender, WorldBattleUnitDieEventArgs e)
    {
        this.RefreshContent();
    }
}
