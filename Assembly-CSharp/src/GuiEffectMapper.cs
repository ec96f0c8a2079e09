/*
 * Lays out a vertical list of effect descriptions as reused GuiEffectItem rows. Each row is
 * stacked below the previous one, and the list is sized to their total height. Initialize must run
 * first to store the service and create the row delegate that LoadEffects passes to the table.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class GuiEffectMapper : MonoBehaviour
{
	public AgeTransform EffectsList;
	public Transform EffectPrefab;
	public float HorizontalMargin = 8f;

	/// <summary>
	/// Running vertical offset during a load; it ends as the list height.
	/// </summary>
	protected float height;
	protected bool allowLineFeed = true;

	protected AgeTransform.RefreshTableItem<EffectDescription> refreshEffectMapperElementDelegate;

	public Cyrotor.Unity.Gui.IGuiService GuiService
	{
		get;
		set;
	}

	public void Initialize(Cyrotor.Unity.Gui.IGuiService guiService, bool allowLineFeedFlag = true)
	{
		this.GuiService = guiService;
		this.refreshEffectMapperElementDelegate = new AgeTransform.RefreshTableItem<EffectDescription>(this.RefreshEffectMapperElement);
		this.allowLineFeed = allowLineFeedFlag;
	}

	public virtual void LoadEffects(List<EffectDescription> effectMapperElements)
	{
		if (effectMapperElements != null && effectMapperElements.Count > 0)
		{
			// Reset before the refresh, because each row callback adds its own height.
			height = 0;
			EffectsList.ReserveChildren(effectMapperElements.Count, EffectPrefab, "Item");
			EffectsList.RefreshChildrenIList(effectMapperElements, this.refreshEffectMapperElementDelegate, true, false);
			EffectsList.Height = height;
		}
		else
		{
			UnloadEffects();
		}
	}

	public void UnloadEffects()
	{
		// Rows stay in the table and are only made transparent, while the list height is zeroed.
		EffectsList.Height = 0;
		List<AgeTransform> children = EffectsList.GetChildren();
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Alpha = 0f;
		}
	}

	public void ParseTooltipEffects(Cyrotor.Unity.Gui.GuiElement guiElement)
	{
	}

	protected virtual void RefreshEffectMapperElement(AgeTransform tableitem, EffectDescription elementDescription, int index)
	{
		tableitem.Width = EffectsList.Width;
		tableitem.Y = height;
		GuiEffectItem effectItem = tableitem.GetComponent<GuiEffectItem>();
		effectItem.Value.AgeTransform.X = HorizontalMargin;
		effectItem.Value.AgeTransform.Width = EffectsList.Width - 2 * HorizontalMargin;
		effectItem.Value.AgeTransform.Y = 0f;
		effectItem.SetContent(elementDescription, allowLineFeed);
		tableitem.Height = effectItem.Value.AgeTransform.Height;
		height += effectItem.Value.AgeTransform.Height;
		// Rows whose height is not an even whole number add one extra unit. A row 17 high advances
		// the offset by 18, while a row 16 high advances it by 16.
		float testValue = UnityEngine.Mathf.Floor(effectItem.Value.AgeTransform.Height * 0.5f);
		if ((testValue * 2) != effectItem.Value.AgeTransform.Height)
		{
			height++;
		}
	}
}
