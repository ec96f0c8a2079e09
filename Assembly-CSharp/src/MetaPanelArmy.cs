/*
 * Shows one army through three child panels: commander, content and control. Bind subscribes to
 * the army's Refreshed event and its empire's army collection, then binds the children; with no
 * game loaded yet, a coroutine waits and rebinds later. The control panel is shown only for the
 * active player's own army; otherwise it is hidden and the content panel moves into its left
 * margin. Hide, unload and game unload all go through Unbind.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class MetaPanelArmy : MetaPanel
{
	public ArmyCommanderPanel ArmyCommanderPanel;

	public ArmyControlPanel ArmyControlPanel;

	public ArmyContentPanel ArmyContentPanel;

	private UnityCoroutine binding;

	private Army bindingArmy;

	/// <summary>
	/// Content panel's left margin, read in OnLoadGame, restored whenever the control panel is
	/// shown, and rescaled by OnApplyHighDefinition.
	/// </summary>
	private float defaultArmyContentOffset;

	private DepartmentOfDefense armyDefense;

	public Army Army { get; private set; }

	protected bool IsOtherEmpire { get; set; }

	public override void Bind(params object[] parameters)
	{
		base.Bind(parameters);

		// Unbinding first drops the previous army's handlers, so a rebind never leaves the old
		// army refreshing this panel.
		if (this.Army != null)
		{
			this.Unbind();
		}

		if (parameters.Length == 0)
		{
			return;
		}

		Army army = parameters[0] as Army;
		if (army == null)
		{
			return;
		}

		// With no game yet, the army is parked in bindingArmy for BindAsync. While a wait is
		// already running, this call's army is not stored and the first one is kept.
		if (this.Game == null)
		{
			if (this.binding == null)
			{
				this.bindingArmy = army;

				this.binding = UnityCoroutine.StartCoroutine(this, this.BindAsync());

				// If the coroutine reports finished right after starting, the handle is cleared so
				// a later deferred Bind can start a new wait.
				if (this.binding.IsFinished)
				{
					this.binding = null;
				}
			}
			return;
		}

		this.Army = army;
		this.Army.Refreshed += this.Army_Refreshed;

		this.armyDefense = this.Army.Empire.GetAgency<DepartmentOfDefense>();
		this.armyDefense.ArmiesCollectionChange += this.ArmyDefense_ArmiesCollectionChange;

		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// True when the army belongs to an empire other than the active player's; this decides
		// whether the control panel is bound and shown.
		this.IsOtherEmpire = playerControllerRepositoryService.ActivePlayerController.Empire != this.Army.Empire;

		this.ArmyCommanderPanel.Bind(this.Army);
		this.ArmyContentPanel.Bind(this.Army);

		if (this.IsOtherEmpire == false)
		{
			this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.defaultArmyContentOffset;
			this.ArmyControlPanel.Bind(this.Army);
			if (this.ArmyControlPanel.IsVisible == false)
			{
				this.ArmyControlPanel.Show();
			}
		}
		else
		{
			// Other empires' armies get no control panel, so the content panel moves left to the
			// control panel's margin.
			this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.ArmyControlPanel.GetComponent<AgeTransform>().PixelMarginLeft;
			if (this.ArmyControlPanel.IsVisible == true)
			{
				this.ArmyControlPanel.Hide(true);
			}
		}

	}

	public override AgeTransform GetTooltipAnchor()
	{
		return this.ArmyCommanderPanel.GetComponent<AgeTransform>();
	}

	public override AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		return AgeTooltipAnchorMode.ScreenRight;
	}

	public override void Unbind()
	{
		// Children are unbound only while an army is bound. A second call, such as OnHide followed
		// by the base hide, finds Army and armyDefense null and only reaches base.Unbind.
		if (this.Army != null)
		{
			this.ArmyContentPanel.Unbind();
			this.ArmyControlPanel.Unbind();
			this.ArmyCommanderPanel.Unbind();
			this.Army.Refreshed -= this.Army_Refreshed;
			this.Army = null;
		}

		if (this.armyDefense != null)
		{
			this.armyDefense.ArmiesCollectionChange -= this.ArmyDefense_ArmiesCollectionChange;
			this.armyDefense = null;
		}

		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();

		this.ArmyCommanderPanel.RefreshContent();

		if (this.IsOtherEmpire == false)
		{
			this.ArmyControlPanel.RefreshContent();
		}

		this.ArmyContentPanel.RefreshContent();
	}

    protected override IEnumerator OnHide(bool instant)
    {
        this.ArmyCommanderPanel.Hide(false);
		this.ArmyControlPanel.Hide(false);
		this.ArmyContentPanel.Hide(false);
		this.Unbind();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
        // The control panel gets the content panel as its unit list before any child loads.
        this.ArmyControlPanel.UnitListPanel = this.ArmyContentPanel;
        this.ArmyCommanderPanel.Load();
		this.ArmyControlPanel.Load();

        this.ArmyContentPanel.Load();
        yield break;
	}

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
		this.defaultArmyContentOffset = this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        base.GuiService.Show(typeof(CurrentQuestPanel));
		base.GuiService.Show(typeof(CityLabelLayerPanel));
        base.GuiService.Show(typeof(ArmyLabelLayerPanel));
        base.GuiService.Show(typeof(VillageLabelLayerPanel));
		this.ArmyCommanderPanel.Show(parameters);
		this.ArmyContentPanel.Show(parameters);

		if (this.IsOtherEmpire == false)
		{
			this.ArmyControlPanel.Show(parameters);
			this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.defaultArmyContentOffset;
		}
		else
		{
			this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.ArmyControlPanel.GetComponent<AgeTransform>().PixelMarginLeft;
			if (this.ArmyControlPanel.IsVisible == true)
			{
				this.ArmyControlPanel.Hide(true);
			}
		}
		this.RefreshContent();
    }

	protected override void OnUnload()
	{
		this.Unbind();
		this.ArmyCommanderPanel.Unload();
		this.ArmyControlPanel.Unload();
		this.ArmyContentPanel.Unload();
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.Unbind();
		base.OnUnloadGame(game);
	}

	private void ArmyDefense_ArmiesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Only the removal of this exact army from its empire's collection resets the cursor;
		// additions and other armies are ignored.
		if (e.Action == CollectionChangeAction.Remove && e.Element is Army && e.Element == this.Army)
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			cursorService.ChangeCursorBack();
		}
	}

	private void Army_Refreshed(object sender)
	{
		this.RefreshContent();
	}

	private IEnumerator BindAsync()
	{
		// Polls once per frame until a game exists, then clears the handle before re-entering Bind
		// so a later deferred Bind can wait again.
		while (this.Game == null)
		{
			yield return null;
		}

		this.binding = null;

		if (this.bindingArmy != null)
		{
			this.Bind(new object[]
			{
				this.bindingArmy
			});
			this.bindingArmy = null;
		}

		yield break;
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Scales the saved margin and rounds it to whole pixels; for example, 40 at scale 1.5
		// gives 60.
		this.defaultArmyContentOffset = Mathf.Round(scale * this.defaultArmyContentOffset);
	}
}
