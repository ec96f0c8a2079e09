/*
 * Shows or hides a titled text box for a quest. The content is localized, and its quest variables
 * are substituted and coloured through QuestStepItem.ComputeLocalizedQuestText; the title is shown
 * as given.
 */
using UnityEngine;

public class QuestSummary : MonoBehaviour
{
   #region Public Variables

   public AgeTransform AgeTransform;

   public AgePrimitiveLabel TitleLabel;

   public AgePrimitiveLabel ContentLabel;
   #endregion

   #region Private Variables

   private Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper;
   #endregion
   #region Methods

   public void Show(Quest quest, string title, string content)
   {
      AgeTransform.Visible = true;
      this.TitleLabel.Text = title;
      this.ContentLabel.Text = QuestStepItem.ComputeLocalizedQuestText(content, quest.LocalizationVariables);
   }

   public void Hide()
   {
      AgeTransform.Visible = false;
   }
   #endregion
}
