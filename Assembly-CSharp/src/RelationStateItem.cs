/*
 * Places a label over a region given as Bounds and shows a diplomatic relation state's title. Its
 * tooltip holds the localized title and description separated by a blank line. The text is left
 * unchanged when no GUI element matches the state name.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class RelationStateItem : MonoBehaviour
{
   #region Public Variables
   public AgeTransform AgeTransform;

   public AgePrimitiveLabel Label;
   #endregion

   #region Methods
   public void RefreshContentWith3DView(DiplomaticRelationState relationState, Bounds position)
   {
      Rect relationStateItemRect = new Rect(position.center.x - position.extents.x, position.center.y - position.extents.y, position.size.x, position.size.y);
      this.AgeTransform.X = relationStateItemRect.xMin;
      // The vertical axis is flipped against Screen.height: with a screen 1080 high, yMin 100 and
      // height 50, Y becomes 930.
      this.AgeTransform.Y = Screen.height - relationStateItemRect.yMin - relationStateItemRect.height;
      this.AgeTransform.Width = relationStateItemRect.width;
      this.AgeTransform.Height = relationStateItemRect.height;

      IGuiService guiService = Services.GetService<IGuiService>();
      IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
      GuiElement guiElement;
      if (guiPanelHelper.TryGetGuiElement(relationState.Name, out guiElement))
      {
         this.Label.Text = guiElement.Title;
         this.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString(guiElement.Title) + "\r\n\r\n" + AgeLocalizer.Instance.LocalizeString(guiElement.Description);
      }
   }
   #endregion
}
