/*
 * Extends a diplomatic term option line with a quantity label, whose value depends on the kind of
 * term that is bound.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class QuantifiedTermOptionLine : TermOptionLine
{
    public AgePrimitiveLabel QuantityLabel;

    public float Quantity { get; private set; }
    public float NetQuantity { get; private set; }

    public override void Bind(GuiDiplomaticTerm guiDiplomaticTerm, TermOptionsListPanel parent)
    {
        base.Bind(guiDiplomaticTerm, parent);

        // Resource exchanges take both stock and net values, booster exchanges take only the stock
        // value, and any other term counts as a quantity of 1 with a net of 0.
        if (this.GuiDiplomaticTerm.Term is DiplomaticTermResourceExchange)
        {
            this.Quantity = this.GuiDiplomaticTerm.StockValue;
            this.NetQuantity = this.GuiDiplomaticTerm.NetValue;
        }
        else if (this.GuiDiplomaticTerm.Term is DiplomaticTermBoosterExchange)
        {
            this.Quantity = this.GuiDiplomaticTerm.StockValue;
            this.NetQuantity = 0f;
        }
        else
        {
            this.Quantity = 1f;
            this.NetQuantity = 0f;
        }

        // The label always shows Quantity, never NetQuantity.
        this.QuantityLabel.Text = GuiFormater.FormatGui(this.Quantity, false, true, false, 1);
    }
}
