/*
 * Shows a diplomatic contract between two empires in three tables: symmetric terms shared by both,
 * and one-sided terms grouped by the empire that provides them. Bind stores the contract and both
 * empires. RefreshContent rebuilds every table, sizes the scroll area and scrolls back to the top.
 * RefreshTermLine binds each row to its term and to this panel. Rows report clicks and quantity
 * changes back here, and the panel forwards them by SendMessage to the GameObject given as the
 * first show parameter, which is cleared on hide.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class ContractPanel : GuiPanel
{
	public Transform BilateralTermLinePrefab;

	public Transform UnilateralTermLinePrefab;

	public AgeTransform BilateralTermsTable;

	public AgeTransform MyUnilateralTermsTable;

	public AgeTransform TheirUnilateralTermsTable;

	public AgeControlScrollView ScrollView;

	public AgeTransform VirtualArea;

	private DiplomaticContract diplomaticContract;

	private Empire myEmpire;

	private Empire otherEmpire;

	private AgeTransform.RefreshTableItem<DiplomaticTerm> refreshTermLineDelegate;

	private GameObject selectionClient;

	public DiplomaticContract DiplomaticContract
	{
		get
		{
			return diplomaticContract;
		}
	}

	public ContractPanel()
	{
	}

	public void Bind(DiplomaticContract contract, Empire myEmpire, Empire otherEmpire)
	{
		diplomaticContract = contract;
		this.myEmpire = myEmpire;
		this.otherEmpire = otherEmpire;
		// While the panel is hidden, the tables stay as they were until RefreshContent is called.
		if (base.IsVisible)
		{
			RefreshContent();
		}
	}

	public void Unbind()
	{
		UnbindTermLines();
		diplomaticContract = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		UnbindTermLines();
		RefreshBilateralTermsTable();
		RefreshUnilateralTermsTable(MyUnilateralTermsTable, myEmpire);
		RefreshUnilateralTermsTable(TheirUnilateralTermsTable, otherEmpire);
		// Both one-sided tables share one row under the bilateral table, so the scroll height adds
		// the taller of the two; for example 120 + max(60, 90) = 210.
		VirtualArea.Height = BilateralTermsTable.Height + Mathf.Max(MyUnilateralTermsTable.Height, TheirUnilateralTermsTable.Height);
		ScrollView.ResetUp();
	}

	public void OnClickContractTermLine(ContractTermLine contractTermLine)
	{
		// Messages are dropped while the panel is hidden or when no client GameObject was passed
		// on show.
		if (base.IsVisible && selectionClient != null && contractTermLine != null)
		{
			selectionClient.SendMessage("OnClickContractTermLine", contractTermLine);
		}
	}

	public void OnChangeContractTermLineQuantity(ContractTermLine contractTermLine)
	{
		if (base.IsVisible && selectionClient != null && contractTermLine != null)
		{
			selectionClient.SendMessage("OnChangeContractTermLineQuantity", contractTermLine);
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The delegate is created once so every table refresh reuses it, and OnUnload clears it.
		refreshTermLineDelegate = RefreshTermLine;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		selectionClient = null;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Only the first parameter is read, and a value that is not a GameObject leaves
		// selectionClient null through the as cast.
		if (parameters.Length > 0)
		{
			selectionClient = (parameters[0] as GameObject);
		}
	}

	protected override void OnUnload()
	{
		refreshTermLineDelegate = null;
		base.OnUnload();
	}

	private void RefreshBilateralTermsTable()
	{
		List<DiplomaticTerm> terms = DiplomaticContract.Terms.Where(term => term.Definition.Symetric).ToList();
		BilateralTermsTable.ReserveChildren(terms.Count, BilateralTermLinePrefab, "Term");
		BilateralTermsTable.RefreshChildrenIList(terms, refreshTermLineDelegate, true, false);
		if (BilateralTermsTable.GetChildren().Count > 0)
		{
			// The height assumes every row is as tall as the first one: rows of 30 with margin 4
			// and spacing 6 take 40 each, so 3 terms give 120.
			float rowHeight = BilateralTermsTable.GetChildren()[0].Height + BilateralTermsTable.VerticalMargin + BilateralTermsTable.VerticalSpacing;
			BilateralTermsTable.Height = rowHeight * (float)terms.Count;
		}
		else
		{
			BilateralTermsTable.Height = 0f;
		}
	}

	private void RefreshUnilateralTermsTable(AgeTransform termsTable, Empire empireWhichProvides)
	{
		// Only asymmetric terms that this empire provides go into this table.
		List<DiplomaticTerm> terms = DiplomaticContract.Terms.Where(term => !term.Definition.Symetric && term.EmpireWhichProvides == empireWhichProvides).ToList();
		termsTable.ReserveChildren(terms.Count, UnilateralTermLinePrefab, "Term");
		termsTable.RefreshChildrenIList(terms, refreshTermLineDelegate, true, false);
		if (termsTable.GetChildren().Count > 0)
		{
			float rowHeight = termsTable.GetChildren()[0].Height + termsTable.VerticalMargin + termsTable.VerticalSpacing;
			termsTable.Height = rowHeight * (float)terms.Count;
		}
		else
		{
			termsTable.Height = 0f;
		}
		// Both one-sided tables start just below the bilateral table, so
		// RefreshBilateralTermsTable must size that table before this runs.
		termsTable.Y = BilateralTermsTable.Y + BilateralTermsTable.Height;
	}

	private void RefreshTermLine(AgeTransform tableitem, DiplomaticTerm term, int index)
	{
		ContractTermLine componentInChildren = tableitem.GetComponent<ContractTermLine>();
		if (componentInChildren != null)
		{
			componentInChildren.Bind(term, this);
			componentInChildren.RefreshContent();
		}
	}

	private void UnbindTermLines()
	{
	}
}
