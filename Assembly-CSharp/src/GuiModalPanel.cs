/*
 * Builds a modal panel that finds its animated parts by child name and drives their modifiers as
 * it is shown, hidden, pushed or popped. OnInitialize fills the four AgeTransform fields, and
 * every later method checks each one for null, so a missing part is silently skipped. OnLoad
 * aligns all child ButtonAligners and tints the backdrop. Showing and popping start modifiers with
 * a first argument of true; hiding and pushing use false.
 */
using UnityEngine;

public class GuiModalPanel : Cyrotor.Unity.Gui.GuiModalPanel
{
	/// <summary>
	/// Holds the last child found whose upper-cased name ends with "PANEL"; it stays null if no
	/// child matches.
	/// </summary>
	protected AgeTransform mainPanelTransform;

	protected AgeTransform topClipper;

	protected AgeTransform bottomClipper;

	protected AgeTransform backdrop;

	public IGuiService GuiServiceSpec
	{
		get
		{
			return (IGuiService)(object)base.GuiService;
		}
	}

	/// <summary>
	/// Unlike the main panel, a clipper is skipped while its modifiers are already running, so a
	/// push never restarts a clipper animation in progress.
	/// </summary>
	public void ModalPush()
	{
		if ((Object)mainPanelTransform != (Object)null && mainPanelTransform.HasModifiers)
		{
			mainPanelTransform.StartAllModifiers(false, false);
		}
		if ((Object)topClipper != (Object)null && topClipper.HasModifiers && !topClipper.ModifiersRunning)
		{
			topClipper.StartAllModifiers(false, false);
		}
		if ((Object)bottomClipper != (Object)null && bottomClipper.HasModifiers && !bottomClipper.ModifiersRunning)
		{
			bottomClipper.StartAllModifiers(false, false);
		}
	}

	/// <summary>
	/// Mirrors ModalPush with a first argument of true, the same argument OnShow uses.
	/// </summary>
	public void ModalPop()
	{
		if ((Object)mainPanelTransform != (Object)null && mainPanelTransform.HasModifiers)
		{
			mainPanelTransform.StartAllModifiers(true, false);
		}
		if ((Object)topClipper != (Object)null && topClipper.HasModifiers && !topClipper.ModifiersRunning)
		{
			topClipper.StartAllModifiers(true, false);
		}
		if ((Object)bottomClipper != (Object)null && bottomClipper.HasModifiers && !bottomClipper.ModifiersRunning)
		{
			bottomClipper.StartAllModifiers(true, false);
		}
	}

	public virtual void RefreshContent()
	{
	}

	protected override System.Collections.IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		// Unity's GetComponentsInChildren also returns an AgeTransform on this panel's own object.
		AgeTransform[] allChildren = ((Component)this).GetComponentsInChildren<AgeTransform>();
		int index = 0;
		while (index < allChildren.Length)
		{
			// Suffixes are tested in order and a later match overwrites an earlier one. For
			// example, "ConfirmPanel" becomes "CONFIRMPANEL" and is stored as the main panel.
			if (((Object)allChildren[index]).name.ToUpper().EndsWith("PANEL"))
			{
				mainPanelTransform = allChildren[index];
			}
			else if (((Object)allChildren[index]).name.ToUpper().EndsWith("TOPCLIPPER"))
			{
				topClipper = allChildren[index];
			}
			else if (((Object)allChildren[index]).name.ToUpper().EndsWith("BOTTOMCLIPPER"))
			{
				bottomClipper = allChildren[index];
			}
			else if (((Object)allChildren[index]).name.ToUpper().EndsWith("BACKDROP"))
			{
				backdrop = allChildren[index];
			}
			index++;
		}
	}

	protected override System.Collections.IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		ButtonAligner[] buttonAligners = ((Component)this).GetComponentsInChildren<ButtonAligner>();
		int index = 0;
		while (index < buttonAligners.Length)
		{
			buttonAligners[index].Align();
			index++;
		}
		// The backdrop is only known after OnInitialize has run.
		if ((Object)backdrop != (Object)null)
		{
			backdrop.AgePrimitive.TintColor = new Color(0.7f, 0.7f, 0.7f);
		}
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		// These start before the base show runs, and the clippers are restarted even if their
		// modifiers are already running.
		if ((Object)mainPanelTransform != (Object)null && mainPanelTransform.HasModifiers)
		{
			mainPanelTransform.StartAllModifiers(true, false);
		}
		if ((Object)topClipper != (Object)null && topClipper.HasModifiers)
		{
			topClipper.StartAllModifiers(true, false);
		}
		if ((Object)bottomClipper != (Object)null && bottomClipper.HasModifiers)
		{
			bottomClipper.StartAllModifiers(true, false);
		}
		yield return base.OnShow(parameters);
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		// An instant hide starts no modifiers and goes straight to the base hide.
		if ((Object)mainPanelTransform != (Object)null && mainPanelTransform.HasModifiers && !instant)
		{
			mainPanelTransform.StartAllModifiers(false, false);
		}
		if ((Object)topClipper != (Object)null && topClipper.HasModifiers && !instant)
		{
			topClipper.StartAllModifiers(false, false);
		}
		if ((Object)bottomClipper != (Object)null && bottomClipper.HasModifiers && !instant)
		{
			bottomClipper.StartAllModifiers(false, false);
		}
		yield return base.OnHide(instant);
	}
}
