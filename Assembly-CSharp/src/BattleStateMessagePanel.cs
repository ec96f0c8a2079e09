/*
 * Shows one centred line describing the battle's state. The line is chosen from the encounter
 * state and, during battle, from whether the active player has a contender in targeting. Bind
 * stores the encounter and looks up the player controller repository service the targeting check
 * needs, so it must run before RefreshContent. On initialise the panel finds its top and bottom
 * clipper children by name. Showing starts their modifiers and an auto-hide coroutine that waits
 * for running modifiers to finish, then two seconds, then hides the panel. Hiding runs the
 * clippers' modifiers with false.
 */
using System.Collections;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class BattleStateMessagePanel : GuiPanel
{
    public Encounter Encounter { get; private set; }

    public void Bind(Encounter encounter)
    {
        this.Encounter = encounter;
        // The game service comes from the global locator, and the repository from that game's own
        // service container, so Bind needs a loaded game.
        var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        this.playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
    }

    public void Unbind()
    {
        this.playerControllerRepositoryService = null;
        if (this.Encounter != null)
        {
            this.Encounter = null;
        }
    }

    public override void RefreshContent()
    {
        if (this.Encounter != null)
        {

            // States not listed here, such as BattleHasEnded, leave the previous text in place but
            // still resize the shape below.
            switch (this.Encounter.EncounterState)
            {
                case EncounterState.Deployment:
                    this.StateDescription.Text = AgeLocalizer.Instance.LocalizeString("%BattleStateDeploymentDescription");
                    break;
                case EncounterState.BattleIsPending:
                    this.StateDescription.Text = AgeLocalizer.Instance.LocalizeString("%BattleStatePendingDescription");
                    break;
                case EncounterState.BattleIsInProgress:
                    if (this.IsInTargetingPhase())
                    {
                        this.StateDescription.Text = AgeLocalizer.Instance.LocalizeString("%BattleStateTargetingDescription");
                    }
                    else
                    {
                        this.StateDescription.Text = AgeLocalizer.Instance.LocalizeString("%BattleStateResolutionDescription");
                    }
                    break;
            }

            // Sizes the backing shape to the measured text and shifts it left by half its width so
            // it stays centred on its anchor: a width of 240 gives an offset of -120.
            this.WidthShape.Width = this.StateDescription.Font.ComputeTextWidth(this.StateDescription.Text, false, false);
            this.WidthShape.PixelOffsetLeft = -0.5f * this.WidthShape.Width;
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // The clippers are optional. Only those found at initialise that carry modifiers are
        // animated.
        if (this.topClipper != null && this.topClipper.HasModifiers)
        {
            this.topClipper.StartAllModifiers(false);
        }

        if (this.bottomClipper != null && this.bottomClipper.HasModifiers)
        {
            this.bottomClipper.StartAllModifiers(false);
        }

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();

        AgeTransform[] allChildren = this.GetComponentsInChildren<AgeTransform>();

        // Matching uses an upper-cased name suffix, so a child whose name ends in TopClipper or
        // BottomClipper in any letter case qualifies. If several children match, the last one
        // found wins.
        for (int i = 0; i < allChildren.Length; ++i)
        {
            if (allChildren[i].name.ToUpper().EndsWith("TOPCLIPPER"))
            {
                this.topClipper = allChildren[i];
            }
            else if (allChildren[i].name.ToUpper().EndsWith("BOTTOMCLIPPER"))
            {
                this.bottomClipper = allChildren[i];
            }
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        if (this.topClipper != null && this.topClipper.HasModifiers)
        {
            this.topClipper.StartAllModifiers();
        }

        if (this.bottomClipper != null && this.bottomClipper.HasModifiers)
        {
            this.bottomClipper.StartAllModifiers();
        }

        this.StartCoroutine(AutoHide());
    }

    private IEnumerator AutoHide()
    {
        // ModifiersRunning is read on the AgeTransform type rather than on the clippers. The wait
        // therefore lasts as long as that flag is set, which covers the animations started just
        // before.
        while (AgeTransform.ModifiersRunning == true)
        {
            yield return null;
        }

        // Once animations stop, the message stays for a fixed two seconds before the panel hides
        // itself.
        yield return new WaitForSeconds(2.0f);
        this.Hide();
    }

    private bool IsInTargetingPhase()
    {
        // Without an active player controller no contender can match, so the resolution text is
        // chosen.
        if (this.playerControllerRepositoryService.ActivePlayerController != null)
        {
            foreach (Contender contender in this.Encounter.Contenders)
            {
                if (contender.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire && contender.ContenderState == ContenderState.TargetingPhaseInProgress)
                {
                    return true;
                }
            }
        }

        return false;
    }

    #region Fields

    public AgeTransform WidthShape;
    public AgePrimitiveLabel StateDescription;

    private AgeTransform topClipper;
    private AgeTransform bottomClipper;

    private string format;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    #endregion
}
