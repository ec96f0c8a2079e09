/*
 * Shows the bailiff report. The title is the description of the GUI element named after the event.
 * The body is a localized intro followed by one line per auction instruction, each built by
 * BuildString. Nothing is filled when the notification isn't a GuiNotificationBailiffReport or no
 * GUI element matches the event name.
 */
using System;
using System.Collections;
using System.Text;

using Cyrotor;
using Cyrotor.Unity.Gui;

public class NotificationPanelBailiffReport : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;
	public AgePrimitiveLabel Description;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		if (this.guiNotification != null && this.notificationItem != null)
		{
			GuiNotificationBailiffReport guiNotificationBailiffReport = this.guiNotification as GuiNotificationBailiffReport;
			GuiElement guiElement;
			if (guiNotificationBailiffReport != null && this.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationBailiffReport.RaisedEvent.EventName, out guiElement))
			{
				this.Title.Text = guiElement.Description;

				this.Description.AgeTransform.Height = this.DescriptionSW.Viewport.Height;

				string descriptionText = AgeLocalizer.Instance.LocalizeString("%NotificationBailiffReportLongDescription");
				for (int index = 0; index < guiNotificationBailiffReport.Instructions.Count; index++)
				{
					AuctionInstruction instruction = guiNotificationBailiffReport.Instructions[index];
					// Each instruction adds a newline and its line, so two instructions give the
					// intro plus two lines.
					descriptionText += "\n" + BuildString(instruction, this.GuiService);
				}

				this.Description.Text = descriptionText;
				this.DescriptionSW.ResetUp();
			}
		}
	}

	/// <summary>
	/// Every line starts with the text localized from a key of the form %&lt;Action&gt;Title. What
	/// follows depends on the instruction's AuctionType. A type with no case adds nothing after the
	/// title.
	/// </summary>
	private static string BuildString(AuctionInstruction instruction, IGuiService guiService)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(AgeLocalizer.Instance.LocalizeString("%" + instruction.Action + "Title"));

		switch (instruction.Priority)
		{
			// Resources and boosters add the quantity, " x ", then the item title. For example,
			// quantity 3 of an item with no GUI element named Foo gives "<title> 3 x Foo".
			case AuctionInstruction.AuctionType.Resource:
			case AuctionInstruction.AuctionType.Booster:
				{
					stringBuilder.Append(" ");
					stringBuilder.Append(instruction.Quantity);
					stringBuilder.Append(" x ");
					GuiElement guiElement;
					// The item's GUI element supplies a localized title when one exists; otherwise
					// the raw item name is printed.
					if (guiService.GuiPanelHelper.TryGetGuiElement(instruction.ItemName, out guiElement))
					{
						stringBuilder.Append(AgeLocalizer.Instance.LocalizeString(guiElement.Title));
					}
					else
					{
						stringBuilder.Append(instruction.ItemName);
					}
					break;
				}

			// Cities show the item name as is, without any lookup.
			case AuctionInstruction.AuctionType.City:
				{
					stringBuilder.Append(" ");
					stringBuilder.Append(instruction.ItemName);

					break;
				}

			case AuctionInstruction.AuctionType.Hero:
				{
					stringBuilder.Append(" ");
					GuiElement guiElement;
					if (guiService.GuiPanelHelper.TryGetGuiElement(instruction.ItemName, out guiElement))
					{
						stringBuilder.Append(AgeLocalizer.Instance.LocalizeString(guiElement.Title));
					}
					else
					{
						stringBuilder.Append(instruction.ItemName);
					}
					break;
				}

			// Units and improvements also append the instruction's Parent after the item title.
			case AuctionInstruction.AuctionType.Unit:
			case AuctionInstruction.AuctionType.Improvement:
				{
					stringBuilder.Append(" ");
					GuiElement guiElement;
					if (guiService.GuiPanelHelper.TryGetGuiElement(instruction.ItemName, out guiElement))
					{
						stringBuilder.Append(AgeLocalizer.Instance.LocalizeString(guiElement.Title));
					}
					else
					{
						stringBuilder.Append(instruction.ItemName);
					}
					stringBuilder.Append(" ");
					stringBuilder.Append(instruction.Parent);
					break;
				}

			// Population lines read: quantity, the localized population word, then the item name.
			case AuctionInstruction.AuctionType.Population:
				{
					stringBuilder.Append(" ");
					stringBuilder.Append(instruction.Quantity);
					stringBuilder.Append(" ");
					stringBuilder.Append(AgeLocalizer.Instance.LocalizeString("%AuctionPopulationTitle"));
					stringBuilder.Append(" ");
					stringBuilder.Append(instruction.ItemName);

					break;
				}
		}

		return stringBuilder.ToString();
	}
}
