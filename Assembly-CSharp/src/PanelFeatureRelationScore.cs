/*
 * Lists the context's diplomatic relation-score modifiers in a table and sizes the feature to fit
 * them. OnLoadGame creates the row delegate. OnShow gathers and filters the modifiers, then
 * refreshes the rows, and the delegate stacks each row under the previous one through the shared
 * height field. OnUnloadGame releases the delegate and destroys the rows, so OnShow depends on
 * OnLoadGame having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureRelationScore : GuiPanelFeature
{
	public override StaticString InternalName
	{
		get
		{
			return "RelationScore";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.refreshModifiersDataReferenceDelegate = new AgeTransform.RefreshTableItem<DiplomaticRelationScore.ModifiersData>(this.RefreshModifiersDataReference);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.modifiersDatasReferences.Clear();
		IRelationScoreProvider relationScoreProvider = this.context as IRelationScoreProvider;
		if (this.context is IRelationScoreProvider)
		{
			IEnumerable<DiplomaticRelationScore.ModifiersData> mofifiersDatas = relationScoreProvider.MofifiersDatas;
			if (mofifiersDatas != null)
			{
				foreach (DiplomaticRelationScore.ModifiersData data in mofifiersDatas)
				{
					this.modifiersDatasReferences.Add(data);
				}
			}
		}
		// Drops null entries and any modifier whose absolute total is under 0.1. A total of -0.05
		// is hidden, while -0.1 stays.
		this.modifiersDatasReferences.RemoveAll((DiplomaticRelationScore.ModifiersData data) => data == null || Math.Abs(data.TotalValue) < 0.1f);
		// Reset before the refresh because the row callback adds each row's height to it. The
		// final sum becomes the table height.
		this.height = 0f;
		this.ModifiersTable.ReserveChildren(this.modifiersDatasReferences.Count, this.ModifierPrefab, "Item");
		this.ModifiersTable.RefreshChildrenIList<DiplomaticRelationScore.ModifiersData>(this.modifiersDatasReferences, this.refreshModifiersDataReferenceDelegate, true, false);
		this.ModifiersTable.Height = this.height;
		int visibleLines = this.ModifiersTable.ComputeVisibleChildren();
		if (visibleLines > 0)
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureRelationScoreModifiersTitle");
			// The feature height is the table plus its top and bottom margins. For example, 6 + 36
			// + 6 = 48.
			base.AgeTransform.Height = this.ModifiersTable.PixelMarginTop + this.ModifiersTable.Height + this.ModifiersTable.PixelMarginBottom;
		}
		else
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureNoRelationScoreModifiersTitle");
			// With no visible rows, the height is only the table's top margin.
			base.AgeTransform.Height = this.ModifiersTable.PixelMarginTop;
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.refreshModifiersDataReferenceDelegate = null;
		this.ModifiersTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Places the row at the running height, then advances it by the row title's height. One pixel
	/// is added when that height is not an even whole number. For title heights 15 and 20, the rows
	/// sit at Y 0 and Y 16, and the total is 36.
	/// </summary>
	private void RefreshModifiersDataReference(AgeTransform tableitem, DiplomaticRelationScore.ModifiersData modifiersData, int index)
	{
		FeatureItemRelationScoreModifier modifierItem = tableitem.GetComponent<FeatureItemRelationScoreModifier>();
		modifierItem.SetContent(modifiersData, base.GuiService.GuiPanelHelper);
		modifierItem.GetComponent<AgeTransform>().Y = this.height;
		this.height += modifierItem.Title.AgeTransform.Height;
		float halfTitleHeight = Mathf.Floor(modifierItem.Title.AgeTransform.Height * 0.5f);
		if (halfTitleHeight * 2f != modifierItem.Title.AgeTransform.Height)
		{
			this.height += 1f;
		}
	}

	public AgePrimitiveLabel Title;

	public AgeTransform ModifiersTable;

	public Transform ModifierPrefab;

	private AgeTransform.RefreshTableItem<DiplomaticRelationScore.ModifiersData> refreshModifiersDataReferenceDelegate;

	private float height;

	private List<DiplomaticRelationScore.ModifiersData> modifiersDatasReferences = new List<DiplomaticRelationScore.ModifiersData>();
}
