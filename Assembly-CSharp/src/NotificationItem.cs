/*
 * Drives one notification row: it binds to a GuiNotification and shows its title, description
 * tooltip, icon and priority tint. It also slides, shifts or widens the row through three position
 * modifiers. InitContent may be called again on the same item: it drops the old subscription
 * before taking the new notification, and OnDestroy drops it for good. The toggle and the
 * notification's Open flag are kept in step. Opening one row closes the other visible open rows
 * before the notification's item click runs and its sounds play.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationItem : MonoBehaviour
{
	public const float VerticalOffset = 2f;

	public AgeTransform AgeTransform;

	public AgeControlToggle Toggle;

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Caption;

	public AgeModifierPosition ExpandModifier;

	public AgeModifierPosition VerticalModifier;

	public AgeModifierPosition HorizontalModifier;

	public AgePrimitiveImage Background;

	public Color InformativeColor;

	public Color WarningColor;

	public Color UrgentColor;

	/// <summary>
	/// Collapsed and expanded widths, read in InitContent from the expand modifier's configured
	/// start and end widths; the animation methods rely on InitContent having run first.
	/// </summary>
	private float minWidth;

	private float maxWidth;

	public GuiNotification GuiNotification { get; private set; }

	public void AnimateHorizontal(bool fadeIn)
	{
		this.HorizontalModifier.AnimateX = true;
		// Fading in slides the row from an offset of one expanded width back to zero; fading out
		// plays the same path in reverse.
		this.HorizontalModifier.StartX = this.maxWidth;
		this.HorizontalModifier.EndX = 0f;
		if (fadeIn)
		{
			this.HorizontalModifier.StartAnimation();
		}
		else
		{
			this.HorizontalModifier.StartAnimationReverse();
		}
	}

	public void AnimateVertical(bool shiftUp)
	{
		this.VerticalModifier.AnimateY = true;
		if (shiftUp)
		{
			// The shift covers the row height plus a 2-unit gap scaled by the upscale factor, e.g.
			// height 40 at factor 1.5 gives 43. Shifting up starts that far away and ends at zero;
			// shifting down does the opposite.
			this.VerticalModifier.StartY = this.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
			this.VerticalModifier.EndY = 0f;
		}
		else
		{
			this.VerticalModifier.StartY = 0f;
			this.VerticalModifier.EndY = 0f + this.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
		}
		this.VerticalModifier.StartAnimation();
	}

	public void AnimateExpand(bool expand)
	{
		this.ExpandModifier.AnimateWidth = true;
		this.ExpandModifier.StartWidth = this.minWidth;
		this.ExpandModifier.EndY = this.maxWidth;
		if (expand)
		{
			this.ExpandModifier.StartAnimation();
		}
		else
		{
			this.ExpandModifier.StartAnimationReverse();
		}
	}

	public void InitContent(GuiNotification guiNotification, GameObject client, bool expand)
	{
		// The widths and positions are set before the early returns, so a row left without a
		// notification still gets them.
		this.minWidth = this.ExpandModifier.StartWidth;
		this.maxWidth = this.ExpandModifier.EndWidth;
		this.HorizontalModifier.AgeTransform.X = 0f;
		this.VerticalModifier.AgeTransform.Y = 0f;
		// Removing the old handler stops a reused row from reacting to its previous notification.
		if (this.GuiNotification != null)
		{
			this.GuiNotification.OpenChange -= this.GuiEvent_OpenChange;
			this.GuiNotification = null;
		}
		if (guiNotification == null)
		{
			return;
		}
		// With no raised event, the row stays unbound and GuiNotification stays null.
		if (guiNotification.RaisedEvent == null)
		{
			return;
		}
		this.GuiNotification = guiNotification;
		this.GuiNotification.OpenChange += this.GuiEvent_OpenChange;
		this.Toggle.State = this.GuiNotification.Open;
		this.Toggle.OnSwitchObject = base.gameObject;
		IGuiService service = Services.GetService<IGuiService>();
		// Icon and tooltip are cleared before the lookup, so a failed lookup does not leave the
		// previous notification's content showing.
		this.Icon.Image = null;
		this.Icon.AgeTransform.OverrideClip = true;
		this.Icon.AgeTransform.ResetAllModifiers(true, false);
		this.Icon.AgeTransform.UniformScale = 1f;
		this.AgeTransform.AgeTooltip.Content = null;
		GuiElement guiElement;
		if (service.GuiPanelHelper.TryGetGuiElement(guiNotification.GetGuiElementName(), out guiElement))
		{
			this.Caption.Text = guiElement.Title;
			this.AgeTransform.AgeTooltip.Content = guiNotification.FormatDescription(guiElement.Description, service);
			Texture2D inlineHelp;
			if (service.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out inlineHelp))
			{
				this.Icon.Image = inlineHelp;
			}
		}
		// A priority other than these three keeps whatever tint was set before.
		if (this.GuiNotification.Priority == GuiNotification.GuiNotificationPriority.Informative)
		{
			this.Background.TintColor = this.InformativeColor;
		}
		else if (this.GuiNotification.Priority == GuiNotification.GuiNotificationPriority.Warning)
		{
			this.Background.TintColor = this.WarningColor;
		}
		else if (this.GuiNotification.Priority == GuiNotification.GuiNotificationPriority.Urgent)
		{
			this.Background.TintColor = this.UrgentColor;
		}
		this.AgeTransform.Width = ((!expand) ? this.minWidth : this.maxWidth);
	}

	protected virtual void OnDestroy()
	{
		this.Toggle.OnSwitchObject = null;
		if (this.Toggle.AgeTransform.AgeTooltip != null)
		{
			this.Toggle.AgeTransform.AgeTooltip.ClientData = null;
		}
		if (this.GuiNotification != null)
		{
			this.GuiNotification.OpenChange -= this.GuiEvent_OpenChange;
			this.GuiNotification = null;
		}
	}

	private void GuiEvent_OpenChange(object sender, EventArgs e)
	{
		this.Toggle.State = this.GuiNotification.Open;
	}

	private void OnDismissItemCB(GameObject obj)
	{
		IGuiNotificationService service = Services.GetService<IGuiNotificationService>();
		// Only a dismissable notification is removed, and it is closed first if open.
		if (this.GuiNotification != null && this.GuiNotification.CanDismiss())
		{
			if (this.GuiNotification.Open)
			{
				this.GuiNotification.Open = false;
			}
			service.DestroyNotification(this.GuiNotification);
		}
	}

	private void OnToggleEventCB(GameObject obj)
	{
		this.GuiNotification.Open = this.Toggle.State;
		if (this.GuiNotification.Open)
		{
			AgeTransform parent = this.AgeTransform.GetParent();
			// Opening this row closes every other visible sibling (alpha above zero) whose
			// notification is open, so at most one visible row stays open.
			for (int i = 0; i < parent.GetChildren().Count; i++)
			{
				NotificationItem notificationItem = parent.GetChildren()[i].GetComponent<NotificationItem>();
				if (notificationItem.AgeTransform.Alpha > 0f && notificationItem != this && notificationItem.GuiNotification != null && notificationItem.GuiNotification.Open)
				{
					notificationItem.GuiNotification.Open = false;
				}
			}
		}
		if (this.GuiNotification.GuiNotificationPanelType != null && this.GuiNotification.Open)
		{
			// A panel type that does not derive from NotificationPanelBase is refused and the
			// notification is closed again; OnItemClick still runs afterwards.
			if (!this.GuiNotification.GuiNotificationPanelType.IsSubclassOf(typeof(NotificationPanelBase)))
			{
				this.GuiNotification.Open = false;
			}
			else
			{
				IGuiService service = Services.GetService<IGuiService>();
				GuiElement guiElement = null;
				ExtendedGuiElement extendedGuiElement = null;
				if (service.GuiPanelHelper.TryGetGuiElement(this.GuiNotification.GetGuiElementName(), out guiElement))
				{
					extendedGuiElement = guiElement as ExtendedGuiElement;
					if (extendedGuiElement != null && extendedGuiElement.Sounds != null && extendedGuiElement.Sounds[GuiNotification.OnShow] != string.Empty)
					{
						AgeAudio.AgeAudioInterface.PlaySound(extendedGuiElement.Sounds[GuiNotification.OnShow]);
					}
				}
				// Unread is read here before it is cleared at the end, so FirstOpening is true
				// only on the first opening, and only then can the first-show sound play.
				NotificationPanelBase.FirstOpening = this.GuiNotification.Unread;
				if (NotificationPanelBase.FirstOpening && extendedGuiElement != null && extendedGuiElement.Sounds != null && extendedGuiElement.Sounds[GuiNotification.OnFirstShow] != string.Empty)
				{
					AgeAudio.AgeAudioInterface.PlaySound(extendedGuiElement.Sounds[GuiNotification.OnFirstShow]);
				}
			}
			this.GuiNotification.OnItemClick(this);
		}
		// Cleared on every toggle, whether opening or closing.
		this.GuiNotification.Unread = false;
	}
}
