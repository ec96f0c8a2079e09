/*
 * Shows a hero's portrait that follows the cursor every frame while the panel is visible, for a
 * single Unit passed to OnShow. Unlike the image drag panel, the cursor loop starts whenever
 * exactly one parameter is given, even if it is not a Unit or has no icon. Hiding clears the unit
 * and stops the loop.
 */
using UnityEngine;
using System.Collections;
using Cyrotor.Unity;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class HeroDragPanel : GuiPanel
{
	public Unit Unit
	{
		get
		{
			return this.unit;
		}
		private set
		{
			this.unit = value;
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.Unit = null;
		this.doUpdate = false;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (parameters.Length == 1)
		{
			this.Unit = (parameters[0] as Unit);
			if (this.Unit != null)
			{
				GuiElement guiElement = null;
				if (this.Unit is IGuiEntity)
				{
					guiElement = (this.Unit as IGuiEntity).Gui;
					Texture2D texture2D;
					if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
					{
						this.HeroPortrait.Image = texture2D;
					}
				}
			}
			UnityCoroutine.StartCoroutine(this, this.UpdateLoop(), null);
		}
		yield break;
	}

	private IEnumerator UpdateLoop()
	{
		this.doUpdate = true;
		while (this.doUpdate)
		{
			yield return null;
			// Each frame the panel's center is placed on the cursor by subtracting half the width
			// and height from the cursor position.
			this.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * this.AgeTransform.Width;
			this.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * this.AgeTransform.Height;
		}
		yield break;
	}

	public AgePrimitiveImage HeroPortrait;

	private bool doUpdate;

	private Unit unit;
}
