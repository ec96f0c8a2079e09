/*
 * Shows one game notification as a GUI panel, bound to a GuiNotification and its NotificationItem
 * passed as the two show parameters. Show either refreshes a visible panel in place for a
 * different notification or runs the normal show sequence, and records the panel in the static
 * OpenedPanel. OnShow marks the notification open and subscribes to its open and visibility
 * changes, so closing or hiding it elsewhere hides this panel. OnHide plays the event's hide
 * sound, unsubscribes, clears Open and drops both references. Dismiss and minimize buttons are
 * built from prefabs once in OnLoad, and the background texture is fetched on game load and
 * released on unload.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;
using AgeAudio;

public class NotificationPanelBase : GuiPanel
{
	public const string NotificationBackgroundImage = "Gui/DynamicBitmaps/Notifications/NotificationBackground";
	public static bool FirstOpening;

	public AgeTransform MainPanel;
	public AgePrimitiveImage MainPanelBackground;

	public AgePrimitiveImage TitleBackground;
	public AgePrimitiveLabel Title;
	public AgePrimitiveImage Icon;
	public AgePrimitiveImage ImmersiveImage;

	protected AgeControlButton dismissButton;
	protected AgeControlButton minimizeButton;

	protected GuiNotification guiNotification;
	protected IGuiNotificationService guiEventService;

	protected NotificationItem notificationItem;

	/// <summary>
	/// Set on every Show and cleared in OnHide, so with several panels, hiding any one of them
	/// clears it.
	/// </summary>
	public static NotificationPanelBase OpenedPanel = null;

	public override void Show(params object[] parameters)
	{
		GuiNotification arg1NotificationModal = parameters[0] as GuiNotification;

		// A visible panel asked to show a different notification is refreshed in place. The same
		// notification, or a hidden panel, goes through base.Show.
		if (IsVisible && arg1NotificationModal != guiNotification)
		{
			Refresh(parameters);
		}
		else
		{
			base.Show(parameters);
		}
		OpenedPanel = this;
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		OpenedPanel = null;

		if (guiNotification != null)
		{
			GuiElement guiElement = null;
			ExtendedGuiElement extendedGuiElement = null;
			if (this.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.RaisedEvent.EventName, out guiElement))
			{
				extendedGuiElement = (guiElement as ExtendedGuiElement);
				// The hide sound plays only when the event's GUI element is an ExtendedGuiElement
				// with a non-empty OnHide sound entry.
				if ((extendedGuiElement != null) && (extendedGuiElement.Sounds != null) && (extendedGuiElement.Sounds[GuiNotification.OnHide] != string.Empty))
				{
					AgeAudioInterface.PlaySound(extendedGuiElement.Sounds[GuiNotification.OnHide]);
				}
			}

			// Handlers are removed before Open is set to false, so an OpenChange raised by that
			// assignment cannot reach GuiEvent_OpenChange and call Hide again during the hide.
			guiNotification.OpenChange -= new System.EventHandler(GuiEvent_OpenChange);
			guiNotification.VisibleChange -= new System.EventHandler(GuiEvent_VisibleChange);
			guiNotification.Open = false;
			guiNotification = null;
		}

		this.notificationItem = null;

		MainPanel.StartAllModifiers(false, false);

		yield return base.OnHide(instant);
	}

	protected override System.Collections.IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		guiEventService = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationService>();

		// Each button is created only once per panel, and a later load keeps the existing one.
		// OnActivateObject routes its activation to this panel's game object.
		if (dismissButton == null)
		{
			GameObject prefab = Resources.Load("Gui/PanelFeatures/Notifications/DismissButtonPrefab") as GameObject;
			AgeTransform newButton = MainPanel.InstanciateChild(prefab.transform, "4DismissButton");
			newButton.Init();
			dismissButton = newButton.GetComponent<AgeControlButton>();
			dismissButton.OnActivateObject = base.gameObject;
		}

		if (minimizeButton == null)
		{
			GameObject prefab = Resources.Load("Gui/PanelFeatures/Notifications/MinimizeButtonPrefab") as GameObject;
			AgeTransform newButton = MainPanel.InstanciateChild(prefab.transform, "5MinimizeButton");
			newButton.Init();
			minimizeButton = newButton.GetComponent<AgeControlButton>();
			minimizeButton.OnActivateObject = base.gameObject;
		}

		// Aligners run after both buttons exist, so the newly added children are laid out too.
		ButtonAligner[] buttonAligners = GetComponentsInChildren<ButtonAligner>();
		for (int i = 0; i < buttonAligners.Length; i++)
		{
			buttonAligners[i].Align();
		}

		yield break;
	}

	protected override System.Collections.IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();

		if (MainPanelBackground != null)
		{
			MainPanelBackground.Image = AgeManager.Instance.FindDynamicTexture(NotificationBackgroundImage, false);
			MainPanelBackground.StretchMode = AgeImageStretchMode.Dynamic;
			MainPanelBackground.TintColor = UnityEngine.Color.white;
		}
	}

	protected void OnMinimizeCB(GameObject obj)
	{
		Hide(false);
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		MainPanel.StartAllModifiers(true, false);

		// Only a two-argument show binds a notification. Any other count leaves the current
		// binding unchanged, which is null after a hide. If either argument has the wrong type,
		// the panel hides itself at once.
		if (parameters.Length == 2)
		{
			guiNotification = parameters[0] as GuiNotification;
			notificationItem = parameters[1] as NotificationItem;

			if ((guiNotification == null) || (notificationItem == null))
			{
				Hide(false);
				yield break;
			}

			guiNotification.Open = true;
			guiNotification.OpenChange += new System.EventHandler(GuiEvent_OpenChange);
			guiNotification.VisibleChange += new System.EventHandler(GuiEvent_VisibleChange);
		}
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		AgeManager.Instance.ReleaseDynamicTexture(NotificationBackgroundImage);
		// The immersive image's texture is released by its name, alongside the fixed background
		// texture.
		if (ImmersiveImage != null && ImmersiveImage.Image != null)
		{
			AgeManager.Instance.ReleaseDynamicTexture(ImmersiveImage.Image.name);
		}

		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Needs guiNotification to be bound. A known element fills the title, the small icon and, when
	/// a large icon is defined, the immersive image; otherwise the immersive image keeps its
	/// current texture. An unknown element clears all three.
	/// </summary>
	protected void SetHeader()
	{
		GuiElement guiElement;
		if (GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.GetGuiElementName(), out guiElement))
		{
			Title.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);

			UnityEngine.Texture2D icon;
			if (GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
			{
				Icon.Image = icon;
			}

			if (!string.IsNullOrEmpty(guiElement.Icons[GuiPanel.IconSize.Large]))
			{
				this.SetImmersiveImage(guiElement);
			}
		}
		else
		{
			Title.Text = string.Empty;
			Icon.Image = null;
			if (ImmersiveImage != null)
			{
				ImmersiveImage.Image = null;
			}
		}
	}

	/// <summary>
	/// Clears the immersive image when the large icon cannot be resolved to a texture.
	/// </summary>
	protected void SetImmersiveImage(GuiElement guiElement)
	{
		UnityEngine.Texture2D icon;
		if (GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out icon))
		{
			ImmersiveImage.Image = icon;
		}
		else
		{
			ImmersiveImage.Image = null;
		}
	}

	/// <summary>
	/// Mirrors OnShow setting Open to true: when the notification is closed from elsewhere, the
	/// panel hides.
	/// </summary>
	private void GuiEvent_OpenChange(object sender, System.EventArgs e)
	{
		if (!guiNotification.Open) 
		{
			Hide(false);
		}
	}

	private void GuiEvent_VisibleChange(object sender, System.EventArgs e)
	{
		if (!guiNotification.Visible)
		{
			Hide(false);
		}
	}

	/// <summary>
	/// A background click does the same as minimize: the panel hides, but the notification is not
	/// destroyed.
	/// </summary>
	private void OnClickBackgroundCB(GameObject obj)
	{
		this.OnMinimizeCB(obj);
	}

	/// <summary>
	/// Dismiss destroys the notification through the service before hiding, whereas minimize only
	/// hides.
	/// </summary>
	private void OnDismissCB(GameObject obj)
	{
		guiEventService.DestroyNotification(guiNotification);
		Hide(false);
	}
}
