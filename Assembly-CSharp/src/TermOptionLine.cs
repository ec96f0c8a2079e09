using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// One diplomatic term that may be added to a contract: its name and icon; a click tells the list panel, which
/// passes it on to the negotiation screen.
/// </summary>
public class TermOptionLine : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgeControlButton Button;

	public AgePrimitiveImage IconImage;

	public AgePrimitiveLabel NameLabel;

	protected GuiDiplomaticTerm guiDiplomaticTerm;

	private TermOptionsListPanel parent;

	public DiplomaticTerm TermOption { get; private set; }

	/// <summary>
	/// Whether the term is provided by another empire than the active player's.
	/// </summary>
	public bool IsOtherEmpire
	{
		get
		{
			IPlayerControllerRepositoryService service = Services.GetService<IGameService>().Game.Services.GetService<IPlayerControllerRepositoryService>();
			return this.TermOption.EmpireWhichProvides != service.ActivePlayerController.Empire;
		}
	}

	public virtual void Bind(DiplomaticTerm termOption, TermOptionsListPanel parent)
	{
		this.TermOption = termOption;
		this.parent = parent;
		this.guiDiplomaticTerm = new GuiDiplomaticTerm(termOption);
		this.Button.OnActivateObject = base.gameObject;
		this.Button.OnActivateMethod = "OnClickTermOptionLineCB";
	}

	public virtual void Unbind()
	{
		this.Button.OnActivateObject = null;
		this.parent = null;
		this.guiDiplomaticTerm = null;
		this.TermOption = null;
	}

	public virtual void RefreshContent()
	{
		this.NameLabel.Text = this.guiDiplomaticTerm.LocalizedName;
		this.IconImage.Image = this.guiDiplomaticTerm.IconTexture;
		this.IconImage.TintColor = this.guiDiplomaticTerm.IconColor;
	}

	private void OnClickTermOptionLineCB(GameObject obj)
	{
		if (this.parent != null)
		{
			this.parent.OnClickTermOptionLine(this);
		}
	}
}
