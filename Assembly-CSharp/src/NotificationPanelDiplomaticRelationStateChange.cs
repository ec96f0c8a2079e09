/*
 * Fills a notification panel for a change in diplomatic relation with another empire. It shows the
 * event's text as the description, the other empire's name in the title and its mood image. It
 * also shows the previous and new relation states, each with a title, a description tooltip and a
 * small icon. Every lookup is independent, and a lookup that fails leaves that part unchanged.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Session;
using System.Collections;
using UnityEngine;

public class NotificationPanelDiplomaticRelationStateChange : NotificationPanelBase
{
	public AgeTransform DescriptionGroup;

	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	public AgePrimitiveImage PreviousRelationIcon;

	public AgePrimitiveLabel PreviousRelationTitle;

	public AgePrimitiveImage NewRelationIcon;

	public AgePrimitiveLabel NewRelationTitle;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationDiplomaticRelationStateChange guiNotificationDiplomaticRelationStateChange = this.guiNotification as GuiNotificationDiplomaticRelationStateChange;
			// Other notification types leave only the header set.
			if (guiNotificationDiplomaticRelationStateChange != null)
			{
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationDiplomaticRelationStateChange.RaisedEvent.EventName, out guiElement))
				{
					this.Description.Text = guiNotificationDiplomaticRelationStateChange.FormatDescription(guiElement.Description, base.GuiService);
					// The label is given the scroll view's viewport height.
					this.Description.AgeTransform.Height = this.DescriptionSW.Viewport.Height;
				}
				EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = guiNotificationDiplomaticRelationStateChange.RaisedEvent as EventDiplomaticRelationStateChange;
				if (eventDiplomaticRelationStateChange != null && eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange != null)
				{
					// The other empire's name is appended to the header title set above.
					this.Title.Text = this.Title.Text + " : " + eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange.LocalizedName;
					Texture2D moodTexture;
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement(eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange.Faction.Affinity.Name, out guiElement) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Mood, out moodTexture))
					{
						this.ImmersiveImage.Image = moodTexture;
					}
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement(eventDiplomaticRelationStateChange.PreviousDiplomaticRelationStateName, out guiElement))
					{
						this.PreviousRelationTitle.Text = guiElement.Title;
						this.PreviousRelationTitle.AgeTransform.AgeTooltip.Content = guiElement.Description;
						// The icon's tooltip copies the title's, so hovering either one shows the
						// state description.
						this.PreviousRelationIcon.AgeTransform.AgeTooltip.Copy(this.PreviousRelationTitle.AgeTransform.AgeTooltip);
						Texture2D relationTexture;
						if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out relationTexture))
						{
							this.PreviousRelationIcon.Image = relationTexture;
						}
					}
					// The guiElement variable is reused, and each lookup overwrites it.
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement(eventDiplomaticRelationStateChange.DiplomaticRelationStateName, out guiElement))
					{
						this.NewRelationTitle.Text = guiElement.Title;
						this.NewRelationTitle.AgeTransform.AgeTooltip.Content = guiElement.Description;
						this.NewRelationIcon.AgeTransform.AgeTooltip.Copy(this.NewRelationTitle.AgeTransform.AgeTooltip);
						Texture2D relationTexture;
						if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out relationTexture))
						{
							this.NewRelationIcon.Image = relationTexture;
						}
					}
				}
			}
		}
		yield break;
	}
}
