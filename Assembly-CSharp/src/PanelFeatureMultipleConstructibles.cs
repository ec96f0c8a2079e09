/*
 * Lists several constructibles in a table, one prefab row each, and sizes the panel to that table.
 * OnLoad builds the row refresh delegate and picks a simulation parser. It uses the GUI service's
 * own parser when the service is an IGuiService, and otherwise a new SimulationEffectParser tied
 * to that service. OnShow reserves the rows, and RefreshConstructibleElement stacks each one below
 * the last, growing the table height as it goes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class PanelFeatureMultipleConstructibles : GuiPanelFeature
{
	public Transform ConstructibleItemPrefab;

	public AgeTransform ConstructiblesTable;

	protected AgeTransform.RefreshTableItem<ConstructibleTooltipData> refreshConstructibleElementDelegate;

    protected IGuiSimulationParser simulationEffectParser;

	public override StaticString InternalName
	{
		get
		{
			return "MultipleConstructibles";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshConstructibleElementDelegate = new AgeTransform.RefreshTableItem<ConstructibleTooltipData>(this.RefreshConstructibleElement);
		if (base.GuiService is IGuiService)
		{
			this.simulationEffectParser = (base.GuiService as IGuiService).GuiSimulationParser;
		}
		else
		{
            SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
			simulationEffectParser.GuiService = base.GuiService;
			this.simulationEffectParser = simulationEffectParser;
		}
		this.Enable();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// The height is zeroed because each row refresh both places its row at the current height
		// and then adds to it.
		this.ConstructiblesTable.Height = 0f;
		MultipleConstructibleTooltipData multipleConstructibleTooltipData = base.context as MultipleConstructibleTooltipData;
		if (multipleConstructibleTooltipData != null)
		{
            List<ConstructibleTooltipData> tooltipDataList = multipleConstructibleTooltipData.ToList();
			if (tooltipDataList != null)
			{
				this.ConstructiblesTable.ReserveChildren(tooltipDataList.Count, this.ConstructibleItemPrefab, "Item");
				this.ConstructiblesTable.RefreshChildrenIList<ConstructibleTooltipData>(tooltipDataList, this.refreshConstructibleElementDelegate, true, false);
			}
		}
		// The panel height subtracts one VerticalSpacing, which drops the spacing added after the
		// last row. For example, two 40-pixel rows with spacing 4 and vertical margin 2 each add
		// 48, giving 96 plus the margins minus 4.
		base.AgeTransform.Height = this.ConstructiblesTable.Height + this.ConstructiblesTable.PixelMarginTop + this.ConstructiblesTable.PixelMarginBottom - this.ConstructiblesTable.VerticalSpacing;
		yield break;
	}

	protected virtual void RefreshConstructibleElement(AgeTransform tableItem, ConstructibleTooltipData tooltipData, int index)
	{
		MultipleConstructibleItem constructibleItem = tableItem.GetComponent<MultipleConstructibleItem>();
		// A row without a MultipleConstructibleItem is skipped and adds nothing to the table
		// height.
		if (constructibleItem == null)
		{
			return;
		}
		// The item is initialized on every refresh with this panel's GUI service and parser before
		// it is shown.
		constructibleItem.Initialize(base.GuiService, this.simulationEffectParser);
		constructibleItem.AgeTransform.Y = this.ConstructiblesTable.Height;
		constructibleItem.Show(tooltipData);
		this.ConstructiblesTable.Height += constructibleItem.AgeTransform.Height + this.ConstructiblesTable.VerticalSpacing + this.ConstructiblesTable.VerticalMargin * 2f;
	}
}
