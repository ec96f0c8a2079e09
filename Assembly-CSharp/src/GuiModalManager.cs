/*
 * Tells modal panels when they are covered or uncovered. The current panel gets ModalPush before
 * base.OnModalShow replaces it, and the panel that becomes current after base.OnModalHide gets
 * ModalPop, so the order around the base calls matters.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;

public class GuiModalManager : global::Cyrotor.Unity.Gui.GuiModalManager
{
	public override void OnModalShow(global::Cyrotor.Unity.Gui.GuiModalPanel modalPanel)
	{
		GuiModalPanel guiModalPanel = CurrentModalPanel as GuiModalPanel;
		if (guiModalPanel != null)
		{
			guiModalPanel.ModalPush();
		}
		base.OnModalShow(modalPanel);
	}

	public override void OnModalHide(global::Cyrotor.Unity.Gui.GuiModalPanel modalPanel)
	{
		base.OnModalHide(modalPanel);
		GuiModalPanel guiModalPanel = CurrentModalPanel as GuiModalPanel;
		if (guiModalPanel != null)
		{
			guiModalPanel.ModalPop();
		}
	}
}
