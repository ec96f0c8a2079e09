/*
 * Fills the Title label from the context, in this order: a title provider's title, the GUI title
 * of an entity that has one, the title of the GUI element named by content, and finally content
 * itself. The label is left untouched when Title is not set.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureTitle : GuiPanelFeature
{
	public override StaticString InternalName
	{
		get
		{
			return "Title";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		if (this.Title != null)
		{
			if (this.context is ITitleFeatureProvider)
			{
				this.Title.Text = (this.context as ITitleFeatureProvider).Title;
			}
			else if (this.context != null && this.context is IGuiEntity && (this.context as IGuiEntity).Gui != null)
			{
				this.Title.Text = (this.context as IGuiEntity).Gui.Title;
			}
			else
			{
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.content, out guiElement))
				{
					this.Title.Text = guiElement.Title;
				}
				else
				{
					this.Title.Text = this.content;
				}
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	public AgePrimitiveLabel Title;
}
