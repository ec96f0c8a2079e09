/*
 * Fills one quest row in a list. RefreshContent stores the quest and looks up the quest's GUI
 * element for the title and picture. It then uses a status element for the icon, tooltip and tint,
 * gets the type label and icon from the static DisplayQuestType, counts completed steps, and wires
 * the selection and pin toggles back to the caller's object. DisplayQuestType is static, so other
 * views can show the same type badge with their own label and image. Unbind does no work and is
 * reached from OnDestroy.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class QuestItem : MonoBehaviour
{
   #region Public Variables

   public AgeTransform AgeTransform;

   public AgePrimitiveImage DescriptionImage;

   public AgePrimitiveImage StatusIcon;

   public AgePrimitiveLabel Title;

   public AgePrimitiveLabel StepsStatus;

   public AgePrimitiveImage TypeIcon;

   public AgePrimitiveLabel TypeTitle;

   public AgeControlToggle SelectionHighlight;

   public AgeControlToggle PinToggle;

   public AgeTransform PinImage;
   #endregion

   #region Properties

   /// <summary>
   /// Set by RefreshContent; holds the quest this row last showed.
   /// </summary>
   public Quest Quest
   {
      get;
      private set;
   }
   #endregion

   #region Methods
   /// <summary>
   /// Picks the type element from the definition name: names starting with "MainQuest" map to
   /// "QuestTypeMain", and all others to "QuestTypeSide", which is also the default. Nothing
   /// changes when that element is missing. typeTitle may be null; typeIcon is written whenever an
   /// icon resolves.
   /// </summary>
   public static void DisplayQuestType(IGuiPanelHelper helper, Quest quest, Empire empire, bool smallIcon, AgePrimitiveLabel typeTitle, AgePrimitiveImage typeIcon)
   {
      GuiElement element = null;
      string typeGUIName = "QuestTypeSide";
      string questName = quest.QuestDefinition.Name;
      if (questName.StartsWith("MainQuest"))
      {
         typeGUIName = "QuestTypeMain";
      }
      else if (questName.StartsWith("SideQuest"))
      {
         typeGUIName = "QuestTypeSide";
      }
      if (helper.TryGetGuiElement(typeGUIName, out element))
      {
         if (typeTitle != null)
         {
            typeTitle.Text = element.Title;

            if (typeTitle.AgeTransform.AgeTooltip != null)
            {
               typeTitle.AgeTransform.AgeTooltip.Content = element.Description;
            }
         }
         // Main quests show the player's faction affinity logo instead of the type element's icon,
         // looked up by the affinity name and sized LogoSmall or LogoLarge.
         if (typeGUIName == "QuestTypeMain")
         {
            if (helper.TryGetGuiElement(empire.Faction.Affinity.Name, out element))
            {
               Texture2D icon;
               if (helper.TryGetTextureFromIcon(element, smallIcon ? GuiPanel.IconSize.LogoSmall : GuiPanel.IconSize.LogoLarge, out icon))
               {
                  typeIcon.Image = icon;
               }
            }
         }
         else
         {
            Texture2D icon;
            if (helper.TryGetTextureFromIcon(element, smallIcon ? GuiPanel.IconSize.Small : GuiPanel.IconSize.Large, out icon))
            {
               typeIcon.Image = icon;
            }
         }
      }
   }

   public void RefreshContent(Quest quest, GameObject client, Empire empire, bool selected, bool active)
   {
      this.Quest = quest;

      IGuiService guiService = Services.GetService<IGuiService>();
      IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;

      GuiElement guiElement = null;
      ExtendedGuiElement extendedGuiElement = null;
      // With no element for the quest name, the image is cleared and the raw definition name
      // becomes the title.
      if (guiPanelHelper.TryGetGuiElement(quest.QuestDefinition.Name, out guiElement))
      {
         extendedGuiElement = guiElement as ExtendedGuiElement;
         if (extendedGuiElement != null)
         {
            this.DescriptionImage.Image = AgeManager.Instance.FindDynamicTexture(extendedGuiElement.Icons.Default);
         }
         else
         {
            this.DescriptionImage.Image = AgeManager.Instance.FindDynamicTexture(guiElement.Icons.Default);
         }
         this.Title.Text = guiElement.Title;
      }
      else
      {
         this.DescriptionImage.Image = null;
         this.Title.Text = this.Quest.QuestDefinition.Name;
      }

      // guiElement is reused: a found status element replaces the quest element and drives the
      // status tooltip and icon, and for extended elements the tint of both the icon and the
      // title.
      switch (this.Quest.QuestState)
      {
         case QuestState.InProgress:
            guiPanelHelper.TryGetGuiElement("QuestStatusCurrent", out guiElement);
            break;

         case QuestState.Completed:
            guiPanelHelper.TryGetGuiElement("QuestStatusComplete", out guiElement);
            break;

         case QuestState.Failed:
            guiPanelHelper.TryGetGuiElement("QuestStatusFailed", out guiElement);
            break;
      }

      if (guiElement != null)
      {
         this.StatusIcon.AgeTransform.AgeTooltip.Content = guiElement.Description;
         Texture2D icon;
         if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
         {
            this.StatusIcon.Image = icon;
         }
         extendedGuiElement = guiElement as ExtendedGuiElement;
         if (extendedGuiElement != null)
         {
            this.StatusIcon.TintColor = extendedGuiElement.Color;
            this.Title.TintColor = extendedGuiElement.Color;
         }
      }

      DisplayQuestType(guiPanelHelper, quest, empire, true, this.TypeTitle, this.TypeIcon);

      // Counts completed steps, e.g. StepStates [Completed, InProgress, Completed] gives "2/3"; an
      // empty array gives "0/0".
      int count = 0;
      for (int i = 0; i < this.Quest.StepStates.Length; i++)
      {
         if (this.Quest.StepStates[i] == QuestState.Completed)
         {
            count++;
         }
      }
      this.StepsStatus.Text = count.ToString() + "/" + this.Quest.StepStates.Length.ToString();

      // Toggling the highlight calls OnSelectQuest on client with this quest as data.
      this.SelectionHighlight.State = selected;
      this.SelectionHighlight.OnSwitchObject = client;
      this.SelectionHighlight.OnSwitchMethod = "OnSelectQuest";
      this.SelectionHighlight.OnSwitchDataObject = quest;

      // Pinning is offered only while the quest is in progress.
      this.PinToggle.AgeTransform.Enable = (this.Quest.QuestState == QuestState.InProgress);
      if (active)
      {
         this.PinImage.StartAllModifiers();
      }
      else
      {
         // After the modifiers are reset, scale and alpha are forced to 1 so the inactive pin
         // shows at full size and opacity.
         this.PinImage.ResetAllModifiers();
         this.PinImage.UniformScale = 1f;
         this.PinImage.Alpha = 1f;
      }
      // Toggling the pin calls OnPinQuestCB on client with the quest as data.
      this.PinToggle.State = active;
      this.PinToggle.OnSwitchObject = client;
      this.PinToggle.OnSwitchMethod = "OnPinQuestCB";
      this.PinToggle.OnSwitchDataObject = quest;
   }

   public void Unbind()
   {
   }
   #endregion

   #region MonoBehaviour
   protected virtual void OnDestroy()
   {
      this.Unbind();
   }
   #endregion
}
