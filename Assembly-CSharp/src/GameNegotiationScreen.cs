/*
 * The negotiation screen with one rival empire (the parameter of Show). It finds the active
 * contract between the two empires in the diplomacy service, or posts an order that creates one and
 * looks again when the order is answered. Two term option panels list what each side may provide;
 * a click on a term adds it to the contract, a click on a listed contract term removes it, and
 * Propose moves the contract to the Proposed state. Leaving goes back to the diplomacy screen.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

/// <summary>
/// Screen where the player builds and proposes a diplomatic contract with a rival empire.
/// </summary>
public class GameNegotiationScreen : GuiPlayerControllerScreen
{
	/// <summary>
	/// Gets the rival empire's localized name in RefreshContent; it is blank while no rival is set.
	/// </summary>
	public AgePrimitiveLabel OtherEmpireName;
	public TermOptionsPanel EmpireTermOptionsPanel;
	public TermOptionsPanel OtherEmpireTermOptionsPanel;
	/// <summary>
	/// Each row is made from ContractTermLinePrefab and shows one term of the contract, in the
	/// order of the contract's Terms.
	/// </summary>
	public AgeTransform ContractTermsTable;
	public Transform ContractTermLinePrefab;
	public AgeTransform ProposeButton;

	/// <summary>
	/// Set by OnShow from its first parameter and cleared by OnHide. While it is null,
	/// FindOrCreateContract does nothing.
	/// </summary>
	private Empire otherEmpire;
	/// <summary>
	/// Non-null only after FindOrCreateContract has found the active contract and bound and shown
	/// both term panels. UnbindContract checks this field to know whether those panels need
	/// undoing.
	/// </summary>
	private DiplomaticContract diplomaticContract;

	public GameNegotiationScreen()
	{
		this.EnableCaptureBackgroundOnShow = true;
		this.EnableMenuAudioLayer = true;
	}

	/// <summary>
	/// The contract is editable only in the Negotiation state, and Propose also needs at least one
	/// term. Example: a Negotiation contract with 2 terms lists two rows and enables Propose; the
	/// same contract once Proposed lists two rows with Propose disabled. Without a contract the
	/// table gets zero and an empty array, and the unbound panels are not refreshed.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		this.OtherEmpireName.Text = ((this.otherEmpire != null) ? this.otherEmpire.LocalizedName : string.Empty);
		bool editable = (this.diplomaticContract != null && this.diplomaticContract.State == DiplomaticContractState.Negotiation);
		int count = (this.diplomaticContract != null) ? this.diplomaticContract.Terms.Count : 0;
		this.ContractTermsTable.ReserveChildren(count, this.ContractTermLinePrefab, "Term");
		this.ContractTermsTable.RefreshChildrenIList<DiplomaticTerm>((this.diplomaticContract != null) ? this.diplomaticContract.Terms : new DiplomaticTerm[0], this.RefreshContractTermLine, true, true);
		this.ProposeButton.Enable = (editable && count > 0);
		if (this.diplomaticContract != null)
		{
			this.EmpireTermOptionsPanel.RefreshContent();
			this.OtherEmpireTermOptionsPanel.RefreshContent();
		}
	}

	/// <summary>
	/// OnCloseCB also reaches the diplomacy screen through this method. Returning true reports the
	/// cancel as handled.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		base.GuiService.Show(typeof(GameDiplomacyScreen), new object[0]);
		return true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		Empire empire = (parameters.Length > 0) ? (parameters[0] as Empire) : null;
		// Showing the screen again for the same rival keeps the contract and panels already bound.
		// A different rival, or no contract yet, unbinds first and searches again.
		if (empire != this.otherEmpire || this.diplomaticContract == null)
		{
			this.UnbindContract();
			this.otherEmpire = empire;
			this.FindOrCreateContract();
		}
		this.RefreshContent();
	}

	/// <summary>
	/// Unbinding before the base hide and clearing the rival makes the next OnShow always search
	/// for a contract again.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		this.UnbindContract();
		this.otherEmpire = null;
		yield return base.OnHide(instant);
	}

	/// <summary>
	/// Needs both the player's empire and a rival. Each panel is bound with its own side first, so
	/// EmpireTermOptionsPanel offers what the player's empire may provide.
	/// </summary>
	private void FindOrCreateContract()
	{
		if (base.Empire == null || this.otherEmpire == null)
		{
			return;
		}
		IDiplomacyService diplomacyService = Services.GetService<IGameService>().Game.Services.GetService<IDiplomacyService>();
		DiplomaticContract contract;
		// The lookup is tried with the empires in both orders, so a contract recorded with the
		// rival first is also found.
		if (diplomacyService.TryGetActiveDiplomaticContract(base.Empire, this.otherEmpire, out contract) || diplomacyService.TryGetActiveDiplomaticContract(this.otherEmpire, base.Empire, out contract))
		{
			this.diplomaticContract = contract;
			this.EmpireTermOptionsPanel.Bind(contract, base.Empire, this.otherEmpire);
			this.EmpireTermOptionsPanel.Show(new object[] { base.gameObject });
			this.OtherEmpireTermOptionsPanel.Bind(contract, this.otherEmpire, base.Empire);
			this.OtherEmpireTermOptionsPanel.Show(new object[] { base.gameObject });
			return;
		}
		Ticket ticket;
		// The ticket is not kept. The answer arrives in OnCreateContractResponse, which runs this
		// search again.
		base.PlayerController.PostOrder(new OrderCreateDiplomaticContract(base.Empire, this.otherEmpire), out ticket, this.OnCreateContractResponse);
	}

	/// <summary>
	/// Hides both panels instantly before unbinding them. It only runs while a contract is set,
	/// because that is the only time the panels are bound.
	/// </summary>
	private void UnbindContract()
	{
		if (this.diplomaticContract != null)
		{
			this.EmpireTermOptionsPanel.Hide(true);
			this.EmpireTermOptionsPanel.Unbind();
			this.OtherEmpireTermOptionsPanel.Hide(true);
			this.OtherEmpireTermOptionsPanel.Unbind();
			this.diplomaticContract = null;
		}
	}

	private void OnCreateContractResponse(object sender, TicketRaisedEventArgs e)
	{
		// The answer is ignored if the screen has been hidden, or if a contract was already found
		// in the meantime, for example by a later OnShow.
		if (base.IsVisible && this.diplomaticContract == null)
		{
			this.FindOrCreateContract();
			if (this.diplomaticContract != null)
			{
				this.RefreshContent();
			}
		}
	}

	/// <summary>
	/// Shared by term changes and Propose. It refreshes whatever the answer was, so the lists
	/// follow the contract's current state.
	/// </summary>
	private void OnContractChangeResponse(object sender, TicketRaisedEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	/// <summary>
	/// The label key is "%" + the definition name + "Title", so a definition named Foo reads
	/// "%FooTitle". The row index is stored as text on the button, and OnRemoveTermCB parses it
	/// back.
	/// </summary>
	private void RefreshContractTermLine(AgeTransform tableItem, DiplomaticTerm term, int index)
	{
		tableItem.GetComponent<AgePrimitiveLabel>().Text = AgeLocalizer.Instance.LocalizeString("%" + term.Definition.Name + "Title");
		AgeControlButton button = tableItem.GetComponent<AgeControlButton>();
		if (button != null)
		{
			button.OnActivateMethod = "OnRemoveTermCB";
			button.OnActivateObject = base.gameObject;
			button.OnActivateData = index.ToString();
		}
	}

	/// <summary>
	/// Nothing is sent unless the contract is negotiable. Each call posts a one-element change
	/// array.
	/// </summary>
	private void PostTermChange(DiplomaticTermChange change)
	{
		if (this.diplomaticContract == null || this.diplomaticContract.State != DiplomaticContractState.Negotiation)
		{
			return;
		}
		Ticket ticket;
		base.PlayerController.PostOrder(new OrderChangeDiplomaticContractTermsCollection(this.diplomaticContract, new DiplomaticTermChange[] { change }), out ticket, this.OnContractChangeResponse);
	}

	private void OnClickTermOptionLine(TermOptionLine termOptionLine)
	{
		this.PostTermChange(DiplomaticTermChange.Add(termOptionLine.TermOption));
	}

	/// <summary>
	/// The stored index refers to the terms as they were listed at the last refresh. For example,
	/// "2" removes the third term.
	/// </summary>
	private void OnRemoveTermCB(GameObject obj)
	{
		this.PostTermChange(DiplomaticTermChange.Remove(int.Parse(obj.GetComponent<AgeControlButton>().OnActivateData)));
	}

	/// <summary>
	/// The button is disabled at once so it cannot be pressed again while the order is pending. The
	/// next refresh enables it again only if the contract is still negotiable and has terms.
	/// </summary>
	private void OnProposeCB(GameObject obj)
	{
		Ticket ticket;
		base.PlayerController.PostOrder(new OrderChangeDiplomaticContractState(this.diplomaticContract, DiplomaticContractState.Proposed), out ticket, this.OnContractChangeResponse);
		this.ProposeButton.Enable = false;
	}

	private void OnCloseCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}
}
