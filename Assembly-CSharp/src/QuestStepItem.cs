/*
 * Shows one step of a quest: its localized description with progress, its status icon, its
 * rewards, and a button that centers the view on the quest's map markers. Bind stores the quest,
 * step index, empire and client, and resolves the quest's GUI element and visible markers.
 * RefreshContent then writes the description, rewards and status from that state, so Bind must
 * come first. Show chains Bind and RefreshContent. Hide and Unbind release the temporary heroes
 * made for reward tooltips and clear the bound state. The static text helpers localize a string,
 * then substitute the quest's variables and colour each substituted word.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuestStepItem : MonoBehaviour
{
   #region Private Variables

   /// <summary>
   /// Colour wrapped around every substituted quest variable by ReplaceQuestVariable.
   /// </summary>
   public static Color QuestVariableColor = new Color32(80, 140, 0, 1);

   /// <summary>
   /// Characters at which quest text is split before each piece is looked up as a variable key.
   /// </summary>
   public static char[] QuestSeparators = new char[] { ';', ',', '/', '\\', ' ', '\t', '.', '\n', '"', '\'' };

   /// <summary>
   /// Markers of the bound quest that the bound empire can see; filled by ParseQuestLocations when
   /// an in-progress step is bound, and cleared by Unbind.
   /// </summary>
   private IEnumerable<QuestMarker> questLocations;

   /// <summary>
   /// Quest element carrying the per-step texts; null when the quest's GUI element is missing or of
   /// another type.
   /// </summary>
   private QuestGuiElement questGuiElement;

   private IGuiPanelHelper guiPanelHelper;

   private GameObject client;

   /// <summary>
   /// Hero droppables shown in the reward table, kept so Unbind can call DestroyTemporaryHero on
   /// each.
   /// </summary>
   private List<DroppableReferenceHero> droppableHeroes = new List<DroppableReferenceHero>();

   #endregion
   #region Public Variables

   public AgeTransform AgeTransform;

   public AgePrimitiveImage StatusIcon;

   public AgePrimitiveLabel DescriptionLabel;

   public AgeControlButton ShowLocationButton;

   public AgeTransform RewardTable;

   public Transform RewardLinePrefab;
   #endregion

   #region Properties
   public int StepIndex
   {
      get;
      private set;
   }

   public QuestStep QuestStep
   {
      get;
      private set;
   }

   private Empire Empire
   {
      get;
      set;
   }

   private Quest Quest
   {
      get;
      set;
   }

   /// <summary>
   /// Unstarted when no quest is bound or when the index lies past the end of StepStates.
   /// </summary>
   private QuestState QuestState
   {
      get
      {
         if (this.Quest == null)
         {
            return QuestState.Unstarted;
         }
         if (this.StepIndex >= this.Quest.StepStates.Length)
         {
            return QuestState.Unstarted;
         }
         return this.Quest.StepStates[this.StepIndex];
      }
   }
   #endregion

   #region Methods
   /// <summary>
   /// Localizes first and then substitutes variables, so variable keys that appear in the localized
   /// text are replaced too. QuestSummary uses it as well.
   /// </summary>
   public static string ComputeLocalizedQuestText(string text, Dictionary<string, string> localizationVariables)
   {
      AgeLocalizer.Instance.LocalizeString(text, ref text);
      ReplaceQuestVariable(text, localizationVariables, out text);
      return text;
   }

   public void Bind(Quest quest, QuestStep step, int index, Empire empire, GameObject client)
   {
      guiPanelHelper = ((IGuiService)Services.GetService<IGuiService>()).GuiPanelHelper;

      this.Empire = empire;
      this.Quest = quest;
      this.QuestStep = step;
      this.StepIndex = index;
      this.client = client;

      GuiElement guiElement = null;
      if (guiPanelHelper.TryGetGuiElement(this.Quest.QuestDefinition.Name, out guiElement))
      {
         questGuiElement = guiElement as QuestGuiElement;
      }

      // The location button is visible only for an in-progress step with at least one marker the
      // empire can see.
      if (ShowLocationButton != null)
      {
         if (QuestState == QuestState.InProgress)
         {
            ParseQuestLocations();
            ShowLocationButton.AgeTransform.Visible = (questLocations.Count() > 0);      
         }
         else
         {
            ShowLocationButton.AgeTransform.Visible = false;
         }
      }
   }

   /// <summary>
   /// Hero droppables are released before the list is cleared. StepIndex becomes -1 and every
   /// reference is dropped, so RefreshContent needs a new Bind.
   /// </summary>
   public void Unbind()
   {
      for (int i = 0; i < droppableHeroes.Count; i++)
      {
         droppableHeroes[i].DestroyTemporaryHero();
      }
      droppableHeroes.Clear();

      this.questLocations = null;
      this.questGuiElement = null;
      this.StepIndex = -1;
      this.QuestStep = null;
      this.Quest = null;
      this.Empire = null;
      this.guiPanelHelper = null;
   }

   /// <summary>
   /// Passes no client, so the location callback centers the view but sends no OnShowLocation
   /// message.
   /// </summary>
   public void Show(Quest quest, QuestStep step, int index, Empire empire)
   {
      this.Bind(quest, step, index, empire, null);
      this.RefreshContent();
      this.AgeTransform.Visible = true;
   }

   public void Hide()
   {
      this.AgeTransform.Visible = false;
      this.Unbind();
   }

   public void RefreshContent()
   {
      this.RefreshStepDescription();
      if (this.RewardTable != null)
      {
         this.ComputeLocalizedReward();
      }
      if (this.StatusIcon != null)
      {
         this.RefreshStatusIcon();
      }
   }
   
   public void SetUnknownReward()
   {
      if (RewardTable == null)
      {
         return;
      }
      this.RewardTable.ReserveChildren(1, this.RewardLinePrefab, "Reward");
      AgeTransform ageTransform = this.RewardTable.GetChildren()[0];
      ageTransform.Visible = true;
      ageTransform.GetComponent<AgePrimitiveLabel>().Text = "?";
      ageTransform.AgeTooltip.Content = string.Empty;
      for (int index = 1; index < this.RewardTable.GetChildren().Count; index++)
      {
         ageTransform = this.RewardTable.GetChildren()[index];
         ageTransform.Visible = false;
      }
      this.RewardTable.ArrangeChildren();
      this.RewardTable.VerticalMargin = 0.5f * (this.RewardTable.Height - this.RewardTable.ChildHeight);
   }
   #endregion

   #region Privates

   /// <summary>
   /// Number of reward lines ComputeLocalizedReward may fill. A reward with a localization key, or
   /// a hidden reward whose step is in progress, takes one line; any other reward takes one line
   /// per droppable entry. E.g. one keyed reward plus one reward with three droppables gives 4.
   /// </summary>
   protected static int ComputeDroppableToShowCount(Quest quest, IEnumerable<QuestReward> questRewards)
   {
      int count = 0;

      foreach (QuestReward questReward in questRewards)
      {
         if (string.IsNullOrEmpty(questReward.LocalizationKey) == false ||
            (questReward.Hidden && quest.StepStates[questReward.StepNumber] == QuestState.InProgress))
         {
            count++;
         }
         else if (questReward.Droppables != null)
         {
            count += questReward.Droppables.Length;
         }
      }

      return count;
   }

   /// <summary>
   /// Rebuilds the text piece by piece from StringHelper.SplitAndKeep. A piece that is a key in
   /// values is replaced by its value, or by the localized title when the value names a GuiElement
   /// in the database, and is then wrapped as colour key + word + "#REVERT#". Returns whether any
   /// piece was replaced; null or empty text yields an empty string and false.
   /// </summary>
   protected static bool ReplaceQuestVariable(string text, Dictionary<string, string> values, out string updatedText)
   {
      if (string.IsNullOrEmpty(text))
      {
         updatedText = string.Empty;
         return false;
      }

      IDatabase<GuiElement> guiElementDatabase = Databases.GetDatabase<GuiElement>(false);

      updatedText = string.Empty;
      bool replaced = false;
      IEnumerable<string> words = Cyrotor.StringHelper.SplitAndKeep(text, QuestSeparators);
      foreach (string word in words)
      {
         string updatedWord = word;
         string value;
         if (values.TryGetValue(word, out value))
         {
            updatedWord = value;

            GuiElement guiElement;
            if (guiElementDatabase != null && guiElementDatabase.TryGetValue(value, out guiElement))
            {
               string titleLocalized = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
               updatedWord = titleLocalized;
            }

            string questVariablehexakey;
            AgeUtils.ColorToHexaKey(QuestStepItem.QuestVariableColor, out questVariablehexakey);
            updatedWord = questVariablehexakey + updatedWord + "#REVERT#";

            replaced = true;
         }
         updatedText += updatedWord;
      }

      return replaced;
   }

   private void RefreshStepDescription()
   {
      string contextText = string.Empty;
      // Without a quest element entry for this index, the text and tooltip come from the keys "%"
      // + step name and "%" + step name + "Tooltip".
      if (this.questGuiElement == null || this.questGuiElement.Steps == null || this.StepIndex >= this.questGuiElement.Steps.Length)
      {
         contextText = AgeLocalizer.Instance.LocalizeString("%" + this.QuestStep.Name);
         this.DescriptionLabel.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%" + this.QuestStep.Name + "Tooltip");
      }
      else
      {
         contextText = AgeLocalizer.Instance.LocalizeString(this.questGuiElement.Steps[this.StepIndex]);

         // An empty localized step text also falls back to the step-name key.
         if (string.IsNullOrEmpty(contextText))
         {
            contextText = AgeLocalizer.Instance.LocalizeString("%" + this.QuestStep.Name);
         }

         if (this.questGuiElement.Steps[this.StepIndex] != null)
         {
            this.DescriptionLabel.AgeTransform.AgeTooltip.Content = this.questGuiElement.Steps[this.StepIndex].Tooltip;
            if (string.IsNullOrEmpty(this.DescriptionLabel.AgeTransform.AgeTooltip.Content))
            {
               this.DescriptionLabel.AgeTransform.AgeTooltip.Content = "%" + this.QuestStep.Name + "Tooltip";
            }
         }
      }

      string progressiontext = string.Empty;
      // $Progression becomes " (value/end)" when the step has a progression value other than -1
      // and a range, e.g. value 2 with range end 5 gives " (2/5)"; otherwise it is removed.
      if (this.Quest.GetStepProgressionValueByName(this.QuestStep.Name) != -1 && this.Quest.GetStepProgressionRangeByName(this.QuestStep.Name) != null)
      {
         progressiontext = " (" + this.Quest.GetStepProgressionValueByName(this.QuestStep.Name) + "/" + this.Quest.GetStepProgressionRangeByName(this.QuestStep.Name).EndValue
            + ")";
      }

      contextText = contextText.Replace("$Progression", progressiontext);

      this.DescriptionLabel.Text = ComputeLocalizedQuestText(contextText, this.Quest.LocalizationVariables);
   }

   private void ComputeLocalizedReward()
   {
      if (this.RewardTable == null)
      {
         return;
      }
      // Only rewards tied to this step are listed. The count from ComputeDroppableToShowCount is
      // reserved up front; null droppables and an early stop leave lines unused, and those are
      // hidden after the loop.
      IEnumerable<QuestReward> rewards = this.Quest.QuestRewards.Where(match => match.StepNumber == StepIndex);
      this.RewardTable.ReserveChildren(ComputeDroppableToShowCount(this.Quest, rewards), this.RewardLinePrefab, "Reward");
      int index = 0;
      foreach (QuestReward questReward in rewards)
      {
         string updatedText = string.Empty;
         if (questReward != null)
         {
            // A hidden reward of an in-progress step shows one placeholder line with the
            // hidden-reward tooltip and ends the listing, so later rewards of this step are not
            // shown.
            if (questReward.Hidden && Quest.StepStates[questReward.StepNumber] == QuestState.InProgress)
            {
               string contextText = string.Empty;
               contextText = AgeLocalizer.Instance.LocalizeString(QuestReward.HidenRewardsLocalizationKey);

               AgeTransform ageTransform = this.RewardTable.GetChildren()[index];
               ageTransform.Visible = true;

               string dotTruncatedText;
               AgeUtils.TruncateString(contextText, ageTransform.GetComponent<AgePrimitiveLabel>(), out dotTruncatedText);
               ageTransform.GetComponent<AgePrimitiveLabel>().Text = dotTruncatedText;

               ageTransform.AgeTooltip.Class = string.Empty;
               ageTransform.AgeTooltip.Content = "%HiddenRewardTooltip";

               index++;
               break;
            }
            else if (string.IsNullOrEmpty(questReward.LocalizationKey) == false)
            {
               // A keyed reward becomes one truncated line, with quest variables replaced and no
               // tooltip.
               updatedText = questReward.ToGuiString("\n");

               string contextText = null;
               Cyrotor.StringHelper.Replace(updatedText, this.Quest.LocalizationVariables, ref contextText);
               AgeTransform ageTransform = this.RewardTable.GetChildren()[index];
               ageTransform.Visible = true;

               string dotTruncatedText;
               AgeUtils.TruncateString(contextText, ageTransform.GetComponent<AgePrimitiveLabel>(), out dotTruncatedText);
               ageTransform.GetComponent<AgePrimitiveLabel>().Text = dotTruncatedText;

               ageTransform.AgeTooltip.Class = string.Empty;
               ageTransform.AgeTooltip.Content = string.Empty;

               index++;
            }
            else if (questReward.Droppables != null)
            {
               for (int i = 0; i < questReward.Droppables.Length; i++)
               {
                  IDroppable droppable = questReward.Droppables[i];
                  if (droppable == null)
                  {
                     continue;
                  }

                  updatedText = questReward.Droppables[i].ToGuiString();

                  string contextText = null;
                  Cyrotor.StringHelper.Replace(updatedText, this.Quest.LocalizationVariables, ref contextText);
                  AgeTransform ageTransform = this.RewardTable.GetChildren()[index];
                  ageTransform.Visible = true;

                  string dotTruncatedText;
                  AgeUtils.TruncateString(contextText, ageTransform.GetComponent<AgePrimitiveLabel>(), out dotTruncatedText);
                  ageTransform.GetComponent<AgePrimitiveLabel>().Text = dotTruncatedText;

                  // Hero droppables are remembered so Unbind can destroy their temporary heroes.
                  DroppableReferenceHero DroppableReferenceHero = droppable as DroppableReferenceHero;
                  if (DroppableReferenceHero != null)
                  {
                     droppableHeroes.Add(DroppableReferenceHero);
                  }

                  droppable.ComputeDroppableTooltipContent(ageTransform.AgeTooltip, this.Empire);

                  index++;
               }
            }
         }
      }

      for (int i = index; i < this.RewardTable.GetChildren().Count; i++)
      {
         this.RewardTable.GetChildren()[i].Visible = false;
      }

      this.RewardTable.ArrangeChildren();
      // Centers the filled lines: a table 100 high with 3 lines of 20 gets a margin of 0.5 * (100
      // - 60) = 20.
      this.RewardTable.VerticalMargin = 0.5f * (this.RewardTable.Height - (index) * this.RewardTable.ChildHeight);
   }

   private void ParseQuestLocations()
   {
      IGameService gameService = Services.GetService<IGameService>();
      IQuestManagementService questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
      List<QuestMarker> results = questManagementService.GetMarkersByQuestGUID(this.Quest.GUID).ToList();
      // Keeps only markers visible to the bound empire.
      results.RemoveAll(match => match.IsVisibleFor(this.Empire) == false);
      this.questLocations = results;
   }

   private void RefreshStatusIcon()
   {
      GuiElement guiElement = null;
      // Unstarted and any other state leave guiElement null, so the icon and tint stay as they
      // were.
      switch (this.QuestState)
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

      ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
      Texture2D icon;
      if (guiElement != null && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
      {
         this.StatusIcon.Image = icon;
      }

      if (extendedGuiElement != null)
      {
         this.StatusIcon.TintColor = extendedGuiElement.Color;
      }
   }
   #endregion
   #region QuestItem
   /// <summary>
   /// Centers the view on the first stored marker only, then notifies client with OnShowLocation if
   /// one was bound.
   /// </summary>
   private void OnShowLocationCB(GameObject obj)
   {
      if (this.questLocations != null)
      {
         IEnumerator<QuestMarker> enumerator = this.questLocations.GetEnumerator();
         if (enumerator.MoveNext())
         {
            IViewService viewService = Services.GetService<IViewService>();
            viewService.SelectAndCenter(enumerator.Current.WorldPosition);

            if (this.client != null)
            {
               this.client.SendMessage("OnShowLocation");
            }
         }
      }
   }
   #endregion
}
