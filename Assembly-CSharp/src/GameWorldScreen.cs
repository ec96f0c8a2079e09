/*
 * Drives the main world-map screen. Alongside its own life cycle it loads, shows, hides and
 * unloads the region panel, the city, village and army label layers, and the city, army and battle
 * meta panels. While shown it listens to the cursor service, and each cursor change picks at most
 * one meta panel through SwitchMetaPanel. Besides SwitchMetaPanel, only OnHide and
 * OnShutdownBattle change the current meta panel. Tooltip placement defers to that panel when
 * there is one. OnLoad must run before OnShow, because the cursor service that OnShow subscribes
 * to is set in OnLoad.
 */
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class GameWorldScreen : GuiPlayerControllerScreen
{
	public GamePauseScreen GamePauseScreen;
	/// <summary>
	/// Loaded and unloaded through this reference in OnLoad and OnUnload.
	/// </summary>
	public RegionPanel RegionPanel;

	/// <summary>
	/// Fallback anchor used when no meta panel is current; OnLoad makes it attach to the bottom
	/// edge only.
	/// </summary>
	public AgeTransform TooltipAnchor;
	/// <summary>
	/// Initial value only; OnLoad replaces it with BottomLeft.
	/// </summary>
	public AgeTooltipAnchorMode TooltipAnchorMode = AgeTooltipAnchorMode.BottomStretch;

	/// <summary>
	/// Meta panel now shown on the world screen, or null when the quest panel and label layers are
	/// in use instead.
	/// </summary>
	private MetaPanel currentMetaPanel;

	public MetaPanel CurrentMetaPanel
	{
		get
		{
			return this.currentMetaPanel;
		}
		private set
		{
			this.currentMetaPanel = value;
		}
	}

	[Service]
	private ICursorService CursorService { get; set; }

	[Service]
	private ICursorTargetService CursorTargetService { get; set; }

	[Ancillary]
	private IWorldPositionningService WorldPositionningService { get; set; }

	/// <summary>
	/// Taken from the current view's camera controller in OnLoad; it stays null if that controller
	/// is not an IWorldViewCameraController.
	/// </summary>
	private IWorldViewCameraController WorldViewCameraController { get; set; }

	/// <summary>
	/// The current meta panel's anchor wins over this screen's own.
	/// </summary>
	public AgeTransform GetTooltipAnchor()
	{
		if (this.CurrentMetaPanel != null)
		{
			return this.CurrentMetaPanel.GetTooltipAnchor();
		}
		return this.TooltipAnchor;
	}

	public AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		if (this.CurrentMetaPanel != null)
		{
			return this.CurrentMetaPanel.GetTooltipAnchorMode();
		}
		return this.TooltipAnchorMode;
	}

	/// <summary>
	/// Returns true only when something consumed the cancel. On a right-click the notification list
	/// gets the first chance. If it doesn't take the click and a cursor service exists, the method
	/// returns false at once, so neither the cursor nor the pause screen sees that right-click.
	/// Otherwise the cursor service tries to handle it. If nothing handled it, the pause screen is
	/// shown and false is returned.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		bool handled = false;

		if (UnityEngine.Input.GetMouseButtonDown(1))
		{
			handled = this.GuiService.GetGuiPanel<NotificationListPanel>().HandleRightClick();
		}

		if (!handled && this.CursorService != null)
		{
			if (UnityEngine.Input.GetMouseButtonDown(1))
			{
				return false;
			}
			handled = this.CursorService.HandleCancelRequest();
		}

		if (!handled)
		{
			this.GuiService.GetGuiPanel<GamePauseScreen>().Show();
		}

		return handled;
	}

	/// <summary>
	/// Clears the meta panel, which brings back the quest panel and label layers.
	/// </summary>
	public void OnDefault()
	{
		this.SwitchMetaPanel(null);
	}

	/// <summary>
	/// After the handler is removed, cursor changes no longer switch meta panels. The meta panel is
	/// hidden directly rather than through SwitchMetaPanel, so the default panels are not reshown.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		if (this.CursorService != null)
		{
			this.CursorService.CursorChanged -= this.CursorService_CursorChanged;
		}

		this.GuiService.GetGuiPanel<RegionPanel>().Hide();
		this.GuiService.GetGuiPanel<CityLabelLayerPanel>().Hide();
		this.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Hide();
		this.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Hide();
		if (this.currentMetaPanel != null)
		{
			this.currentMetaPanel.Hide();
			this.currentMetaPanel = null;
		}

		yield return base.OnHide(instant);
	}

	/// <summary>
	/// Panels load in an order that OnUnload reverses.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		this.RegionPanel.Load();
		this.GuiService.GetGuiPanel<CityLabelLayerPanel>().Load();
		this.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Load();
		this.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Load();
		this.GuiService.GetGuiPanel<MetaPanelCity>().Load();
		this.GuiService.GetGuiPanel<MetaPanelArmy>().Load();
		this.GuiService.GetGuiPanel<MetaPanelBattle>().Load();

		this.CursorService = Services.GetService<ICursorService>();
		this.CursorTargetService = Services.GetService<ICursorTargetService>();

		IViewService viewService = Services.GetService<IViewService>();
		this.WorldViewCameraController = viewService.CurrentView.CameraController as IWorldViewCameraController;

		this.TooltipAnchor.AttachTop = false;
		this.TooltipAnchor.AttachBottom = true;
		this.TooltipAnchorMode = AgeTooltipAnchorMode.BottomLeft;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();

		IGameService gameService = Services.GetService<IGameService>();
		this.WorldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		this.GuiService.GetGuiPanel<EmpireBannerPanel>().Show(EmpireBannerPanel.Full);
		this.GuiService.GetGuiPanel<CityLabelLayerPanel>().Show();
		this.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Show();
		this.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Show();

		// Any region selection is cleared each time the screen opens.
		WorldCursor.SelectedRegion = null;

		if (this.CursorService != null)
		{
			// The subscription comes before the current world cursor is re-applied with its own
			// type and parameters, so any CursorChanged raised by that call reaches this screen.
			// Cursors that aren't world cursors are left alone.
			this.CursorService.CursorChanged += this.CursorService_CursorChanged;
			if (this.CursorService.CurrentCursor != null && this.CursorService.CurrentCursor is WorldCursor)
			{
				this.CursorService.ChangeCursor(this.CursorService.CurrentCursor.GetType(), (object[])this.CursorService.CurrentCursor.Parameters);
			}
		}

		// An optional first parameter that is a City opens its district cursor; anything else
		// resets to the default panels. With no parameters the meta panel is left as it is.
		if (parameters.Length > 0)
		{
			City currentCity = parameters[0] as City;
			if (currentCity == null)
			{
				this.OnDefault();
			}
			else
			{
				this.CursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[] { currentCity });
			}
		}

		this.RefreshContent();
	}

	/// <summary>
	/// Drops the services, then unloads panels in the reverse of OnLoad's order before the base
	/// unload.
	/// </summary>
	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		this.CursorTargetService = null;
		this.CursorService = null;
		this.GuiService.GetGuiPanel<MetaPanelBattle>().Unload();
		this.GuiService.GetGuiPanel<MetaPanelArmy>().Unload();
		this.GuiService.GetGuiPanel<MetaPanelCity>().Unload();
		this.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Unload();
		this.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Unload();
		this.GuiService.GetGuiPanel<CityLabelLayerPanel>().Unload();
		this.RegionPanel.Unload();

		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Unbinds before the game's positioning service is dropped.
		this.Unbind();
		this.WorldPositionningService = null;

		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Picks the meta panel from the new cursor's type, tested in this order: army, district,
	/// encounter, placement. A null cursor, a cursor that isn't a world cursor, or a world cursor
	/// matching none of these clears the meta panel.
	/// </summary>
	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		if (e.CurrentCursor != null)
		{
			WorldCursor worldCursor = e.CurrentCursor as WorldCursor;
			if (worldCursor != null)
			{
				ArmyWorldCursor armyWorldCursor = e.CurrentCursor as ArmyWorldCursor;
				if (armyWorldCursor != null)
				{
					this.SwitchMetaPanel(this.GuiService.GetGuiPanel<MetaPanelArmy>(), new object[] { armyWorldCursor.Army });
					return;
				}
				else
				{
					DistrictWorldCursor districtWorldCursor = e.CurrentCursor as DistrictWorldCursor;
					if (districtWorldCursor != null)
					{
						this.SwitchMetaPanel(this.GuiService.GetGuiPanel<MetaPanelCity>(), new object[] { districtWorldCursor.City, districtWorldCursor.District });
						return;
					}
					else
					{
						EncounterWorldCursor encounterWorldCursor = e.CurrentCursor as EncounterWorldCursor;
						if (encounterWorldCursor != null)
						{
							Encounter encounter = encounterWorldCursor.Encounter;
							// The battle panel opens for the first contender whose GUID has a
							// garrison in this empire's DepartmentOfDefense. With no such
							// contender, or no empire, the current meta panel is kept unchanged.
							if (this.Empire != null)
							{
								DepartmentOfDefense agency = this.Empire.GetAgency<DepartmentOfDefense>();
								for (int index = 0; index < encounter.Contenders.Count; index++)
								{
									Contender contender = encounter.Contenders[index];
									if (agency.GetGarrison(contender.GUID) != null)
									{
										this.SwitchMetaPanel(this.GuiService.GetGuiPanel<MetaPanelBattle>(), new object[] { encounter, contender, encounterWorldCursor.WorldEncounter });
										break;
									}
								}
							}
							return;
						}
						else
						{
							IWorldPlacementCursorWithCaption worldPlacementSite = e.CurrentCursor as IWorldPlacementCursorWithCaption;
							if (worldPlacementSite != null)
							{
								this.SwitchMetaPanel(this.GuiService.GetGuiPanel<MetaPanelPlacement>(), new object[] { worldPlacementSite });
								return;
							}

							this.SwitchMetaPanel(null);
						}
					}
				}
			}
		}

		this.SwitchMetaPanel(null);
	}

	/// <summary>
	/// Centers on the city of the region in the visible region panel. It does nothing if the panel
	/// is hidden or the region has no city.
	/// </summary>
	private void OnCurrentCity(UnityEngine.GameObject obj)
	{
		RegionPanel regionPanel = this.GuiService.GetGuiPanel<RegionPanel>();

		if (regionPanel.IsVisible)
		{
			City city = regionPanel.Region.City;
			if (city != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					viewService.SelectAndCenter(city, true);
				}
			}
		}
	}

	/// <summary>
	/// Steps forward through the empire's cities and wraps around: with 3 cities and index 2
	/// current, (2 + 1) % 3 = 0 selects the first city. If the city panel isn't the current meta
	/// panel, the first city is chosen.
	/// </summary>
	private void OnNextCity(UnityEngine.GameObject obj)
	{
		System.Collections.ObjectModel.ReadOnlyCollection<City> cities = this.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
		if (cities.Count > 0)
		{
			City target = null;
			if (this.currentMetaPanel == this.GuiService.GetGuiPanel<MetaPanelCity>())
			{
				City current = this.GuiService.GetGuiPanel<MetaPanelCity>().City;

				for (int index = 0; index < cities.Count; index++)
				{
					if (cities[index] == current)
					{
						target = cities[(index + 1) % cities.Count];
						break;
					}
				}
			}
			else
			{
				target = cities[0];
			}

			IViewService viewService = Services.GetService<IViewService>();
			if (viewService != null)
			{
				viewService.SelectAndCenter(target, true);
			}
		}
	}

	/// <summary>
	/// Mirror of OnNextCity: with 3 cities and index 0 current, (0 + 3 - 1) % 3 = 2 selects the
	/// last city. Adding Count keeps the left operand non-negative. Without the city panel current,
	/// the last city is chosen. Centering happens only while a cursor service is set.
	/// </summary>
	private void OnPreviousCity(UnityEngine.GameObject obj)
	{
		System.Collections.ObjectModel.ReadOnlyCollection<City> cities = this.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
		if (cities.Count > 0)
		{
			City target = null;
			if (this.currentMetaPanel == this.GuiService.GetGuiPanel<MetaPanelCity>())
			{
				City current = this.GuiService.GetGuiPanel<MetaPanelCity>().City;

				for (int index = 0; index < cities.Count; index++)
				{
					if (cities[index] == current)
					{
						target = cities[(index + cities.Count - 1) % cities.Count];
						break;
					}
				}
			}
			else
			{
				target = cities[cities.Count - 1];
			}

			if (this.CursorService != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					viewService.SelectAndCenter(target, true);
				}
			}
		}
	}

	/// <summary>
	/// Drops the meta panel only if it is the battle panel, and does not reshow the default panels.
	/// </summary>
	private void OnShutdownBattle()
	{
		if (this.CurrentMetaPanel is MetaPanelBattle)
		{
			this.CurrentMetaPanel.Hide();
			this.CurrentMetaPanel = null;
		}
	}

	/// <summary>
	/// Tooltips are hidden on every call. A different panel first hides the old one. If the same
	/// panel is already visible, it is rebound and refreshed instead of shown again. Passing null
	/// shows the quest panel and the three label layers.
	/// </summary>
	private void SwitchMetaPanel(MetaPanel metaPanel, params object[] parameters)
	{
		IGuiTooltipService guiTooltipService = Services.GetService<Cyrotor.Unity.Gui.IGuiTooltipService>() as IGuiTooltipService;
		if (guiTooltipService != null)
		{
			guiTooltipService.HideTooltip();
		}

		if (this.currentMetaPanel != metaPanel)
		{
			if (this.currentMetaPanel != null)
			{
				this.currentMetaPanel.Hide();
			}

			this.currentMetaPanel = metaPanel;
		}

		if (this.currentMetaPanel != null)
		{
			// Bound before Show or RefreshContent, so either one sees the new parameters.
			this.currentMetaPanel.Bind(parameters);
			if (!this.currentMetaPanel.IsVisible)
			{
				this.currentMetaPanel.Show(parameters);
			}
			else
			{
				this.currentMetaPanel.RefreshContent();
			}
		}
		else
		{
			this.GuiService.GetGuiPanel<CurrentQuestPanel>().Show();
			this.GuiService.GetGuiPanel<CityLabelLayerPanel>().Show();
			this.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Show();
			this.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Show();
		}
	}
}
