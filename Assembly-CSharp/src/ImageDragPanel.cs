/*
 * Shows a small icon of a dragged object that follows the cursor every frame until the panel
 * hides. The icon comes from the object's own GUI element or, for a datatable element, from a
 * lookup by its Name. If neither yields an element, no icon is set and the cursor loop is not
 * started. Sucess is cleared on show, hide and destroy; nothing here sets it to true.
 */
using UnityEngine;
using System.Collections;
using Cyrotor.Unity;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class ImageDragPanel : GuiPanel
{
	public object DraggedObject { get; private set; }

	public bool Sucess { get; set; }

	protected virtual void OnDestroy()
	{
		this.DraggedObject = null;
		this.Sucess = false;
	}

    protected override IEnumerator OnHide(bool instant)
	{
		this.DraggedObject = null;
		this.doUpdate = false;
		this.Sucess = false;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.Sucess = false;
		if (parameters.Length == 1)
		{
			this.DraggedObject = parameters[0];
			GuiElement guiElement = null;
			if (this.DraggedObject is IGuiEntity)
			{
				guiElement = (this.DraggedObject as IGuiEntity).Gui;
			}
			else if (this.DraggedObject is IDatatableElement)
			{
				IDatatableElement datatableElement = this.DraggedObject as IDatatableElement;
				IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
				if (guiPanelHelper.TryGetGuiElement(datatableElement.Name, out guiElement))
				{
				}
			}
			if (guiElement != null)
			{
				Texture2D texture2D;
				if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
				{
					this.Image.Image = texture2D;
				}
				UnityCoroutine.StartCoroutine(this, this.UpdateLoop(), null);
			}
		}
		yield break;
	}

	private IEnumerator UpdateLoop()
	{
		this.doUpdate = true;
		while (this.doUpdate)
		{
			yield return null;
			// Centers the panel on the cursor: with the cursor at x 400 and a width of 64, X
			// becomes 368. The first move happens one frame after the loop starts.
			this.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * this.AgeTransform.Width;
			this.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * this.AgeTransform.Height;
		}
		yield break;
	}

	public AgePrimitiveImage Image;

	private bool doUpdate;
}
