/*
 * Diplomatic term row that adds a quantity label, caching Quantity and NetQuantity once at Bind.
 */
using UnityEngine;

public class QuantifiedTermOptionLine : TermOptionLine
{
    public AgePrimitiveLabel QuantityLabel;

    // To avoid the recomputation at each refresh, exchange value is one-time cached
    public float Quantity { get; private set; }
    public float NetQuantity { get; private set; }

    public override void Bind(DiplomaticTerm termOption, TermOptionsListPanel parent)
    {
        base.Bind(termOption, parent);

        // Resource and booster exchanges take their stock and net values from the bound term; any
        // other term counts as one unit with a net of 0.
        if (this.TermOption is DiplomaticTermResourceExchange ||
            this.TermOption is DiplomaticTermBoosterExchange)
        {
            // For a stockpile value, attempt to take them as a whole
            this.Quantity = this.guiDiplomaticTerm.StockValue;
            this.NetQuantity = this.guiDiplomaticTerm.NetValue;
        }
        else
        {
            // Fixed exchange unit are subscribe as individual elements
            this.Quantity = 1f;
            this.NetQuantity = 0f;
        }

        this.QuantityLabel.Text = GuiFormater.FormatGui(this.Quantity, false, true, false);

        // The net value is appended in parentheses only on the own empire's side, and never for
        // booster exchanges.
        if (!this.IsOtherEmpire && !(this.TermOption is DiplomaticTermBoosterExchange))
        {
            //Beautify display of locals available
            this.QuantityLabel.Text += " (" + GuiFormater.FormatGui(this.NetQuantity, false, true, true) + ")";
        }
    }
}
