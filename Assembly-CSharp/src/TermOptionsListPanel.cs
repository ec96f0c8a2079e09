/*
 * Lists the diplomatic term options of one category in a sortable, scrolling table. Setting
 * Category picks the line prefab and loads the sort buttons. SetDiplomaticTerms keeps only terms
 * of that category, so the category must be set first. RefreshContent runs on show, or on Bind
 * while visible; it rebinds every line through a delegate created in OnLoad, sorts the lines and
 * sizes the table. Clicks on a line are forwarded to the selection client.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class TermOptionsListPanel : CategorySubPanel
{
   #region IAgeControlClient
   public Transform TermOptionLinePrefab;

   public Transform QuantifiedTermOptionLinePrefab;

   public SortButtonsContainer SortsContainer;

   public AgeTransform TermOptionsTable;

   public AgeControlScrollView ScrollView;
   #endregion

   #region Properties
   public override StaticString Category
   {
      get
      {
         return this.category;
      }
      // Clearing an earlier category first unsets the sort buttons and the prefab. Resource and
      // Booster terms use the quantified line prefab, and all others use the plain one. An empty
      // value leaves the panel with no prefab.
      set
      {
         //reset category
         if (StaticString.IsNullOrEmpty(this.category) == false)
         {
            this.category = StaticString.Empty;

            SortsContainer.UnsetContent();
            this.prefabToUse = null;
         }

         this.category = value;
         if (StaticString.IsNullOrEmpty(this.category) == false)
         {
            if (Category == "Resource" || Category == "Booster")
            {
               this.prefabToUse = QuantifiedTermOptionLinePrefab;
            }
            else
            {
               this.prefabToUse = TermOptionLinePrefab;
            }
            SortsContainer.SetContent(this.prefabToUse, "Negotiation", null);
         }
      }
   }

   private Empire EmpireWithProvides
   {
      get;
      set;
   }
   #endregion

   #region Methods
   /// <summary>
   /// Content is refreshed now only when visible; otherwise OnShow refreshes it.
   /// </summary>
   public void Bind(Empire empire)
   {
      this.EmpireWithProvides = empire;
      if (this.IsVisible)
      {
         this.RefreshContent();
      }
   }

   public void Unbind()
   {
      this.UnbindTermOptionLines();

      this.termOptions = null;
      this.EmpireWithProvides = null;
   }

   public void SetDiplomaticTerms(List<DiplomaticTerm> termOptions)
   {
      // Filters against the current Category, so after a category change the old filter stays
      // until this is called again.
      this.termOptions = termOptions.Where(term => term.Definition.Category == Category).ToList();
   }

   public override void RefreshContent()
   {
      base.RefreshContent();

      if (this.IsVisible == false)
      {
         return;
      }

      // Existing lines are unbound before the table is reserved and refilled. termOptions must
      // already have been set through SetDiplomaticTerms.
      this.UnbindTermOptionLines();

      this.TermOptionsTable.Height = 0;
      this.TermOptionsTable.ReserveChildren(this.termOptions.Count, this.prefabToUse, "TermOption");
      this.TermOptionsTable.RefreshChildrenIList<DiplomaticTerm>(this.termOptions, this.refreshTermOptionLineDelegate, true, false);
      this.TermOptionsTable.ArrangeChildren();
      this.ScrollView.OnPositionRecomputed();

      SortedLinesTable sortedLinesTable = this.TermOptionsTable.GetComponent<SortedLinesTable>();
      if (sortedLinesTable != null)
      {
         sortedLinesTable.SortLines();
      }

      if (this.TermOptionsTable.GetChildren().Count > 0)
      {
         float height = this.TermOptionsTable.GetChildren()[0].Height + this.TermOptionsTable.VerticalMargin + this.TermOptionsTable.VerticalSpacing;
         this.TermOptionsTable.Height = height * this.termOptions.Count;
      }
      this.ScrollView.ResetUp();
   }

   public void OnClickTermOptionLine(TermOptionLine termOptionLine)
   {
      if (this.IsVisible == false)
      {
         return;
      }

      if (this.selectionClient != null && termOptionLine != null)
      {
         this.selectionClient.SendMessage("OnClickTermOptionLine", termOptionLine);
      }
   }
   #endregion

   #region GuiPanel
   protected override System.Collections.IEnumerator OnLoad()
   {
      yield return base.OnLoad();

      // The delegate exists from load to unload and is what RefreshContent hands to the table.
      this.refreshTermOptionLineDelegate = this.RefreshTermOptionLine;
   }

   protected override System.Collections.IEnumerator OnHide(bool instant)
   {
      yield return base.OnHide(instant);
   }

   protected override System.Collections.IEnumerator OnShow(params object[] parameters)
   {
      yield return base.OnShow(parameters);

      this.RefreshContent();
      yield break;
   }

   protected override void OnUnload()
   {
      this.refreshTermOptionLineDelegate = null;

      base.OnUnload();
   }
   #endregion

   #region Privates

   /// <summary>
   /// Reserved lines without a TermOptionLine component are left as they are.
   /// </summary>
   private void RefreshTermOptionLine(AgeTransform tableitem, DiplomaticTerm termOption, int index)
   {
      TermOptionLine termOptionLine = tableitem.GetComponent<TermOptionLine>();
      if (termOptionLine == null)
      {
         return;
      }

      termOptionLine.Bind(termOption, this);
      termOptionLine.RefreshContent();
   }

   private void UnbindTermOptionLines()
   {
      List<TermOptionLine> children = this.TermOptionsTable.GetChildren<TermOptionLine>(true);
      for (int i = 0; i < children.Count; i++)
      {
         children[i].Unbind();
      }
   }
   #endregion

   #region Fields
   private List<DiplomaticTerm> termOptions;
   private Transform prefabToUse;

   private AgeTransform.RefreshTableItem<DiplomaticTerm> refreshTermOptionLineDelegate;
   #endregion
}
