/*
 * Displays one turn of marketplace exchange history as a header plus a stack of text lines.
 * SetContent stores the turn and player empire, fetches the running game, and shows the revenue
 * group only when the player can collect toll fees. RefreshContent writes the title and revenue
 * and builds one label per transaction through the delegate created in Awake, growing the item's
 * height to fit.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ExchangeTurnItem : MonoBehaviour
{
    private GuiExchangeTurn GuiExchangeTurn { get; set; }

    private Empire PlayerEmpire { get; set; }

    public void SetContent(GuiExchangeTurn guiExchangeTurn, Empire playerEmpire)
    {
        this.GuiExchangeTurn = guiExchangeTurn;
        this.PlayerEmpire = playerEmpire;
        IGameService service = Services.GetService<IGameService>();
        this.game = (service.Game as Game);
        this.RevenueGroup.Visible = DepartmentOfTheInterior.CanCollectTollFeeOnTransactions(this.PlayerEmpire);
    }

    public void UnsetContent()
    {
        this.game = null;
        this.GuiExchangeTurn = null;
        this.PlayerEmpire = null;
    }

    public void RefreshContent()
    {
        // Must be set before the children are refreshed, since the line setup reads it to name
        // tradables.
        this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
        // The turn is shown plus one, so turn 0 appears as 1.
        this.TurnTitleLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%MarketplaceExchangeInfoTurnTitle"), this.GuiExchangeTurn.Turn + 1);
        this.RevenuePerTurnLabel.Text = GuiFormater.FormatQuantity(this.GuiExchangeTurn.Revenue, SimulationProperties.EmpireMoney, 1);
        // Copied before reversing, so the GuiExchangeTurn's own collection keeps its order while
        // lines appear in the opposite order.
        System.Collections.Generic.List<TradableTransaction> transactions = new System.Collections.Generic.List<TradableTransaction>(this.GuiExchangeTurn.Transactions);
        transactions.Reverse();
        // Reset because each line is placed at the current height, which then grows by the line
        // height: three 20-pixel lines land at Y 0, 20 and 40 and leave 60.
        this.ExchangeLinesContainer.Height = 0;
        this.ExchangeLinesContainer.ReserveChildren(transactions.Count, this.ExchangeLinePrefab, "ExchangeLine");
        this.ExchangeLinesContainer.RefreshChildrenIList<TradableTransaction>(transactions, this.setupTransactionLineDelegate, true, false);
        this.AgeTransform.Height = this.ExchangeLinesContainer.Height + this.ExchangeLinesContainer.PixelMarginBottom + this.ExchangeLinesContainer.PixelOffsetBottom;
    }

    protected virtual void Awake()
    {
        this.setupTransactionLineDelegate = new AgeTransform.RefreshTableItem<TradableTransaction>(this.SetupTradableTransaction);
    }

    protected virtual void OnDestroy()
    {
        this.setupTransactionLineDelegate = null;
    }

    private void SetupTradableTransaction(AgeTransform tableItem, TradableTransaction transaction, int index)
    {
        string transactionEmpire = this.GetTransactionEmpire(transaction);
        string quantityAndName = this.GetTransactionQuantity(transaction) + this.GetTransactionTradabableName(transaction);
        // The price sign is dropped, so the transaction type alone decides the wording.
        string priceText = GuiFormater.FormatInstantCost(game.Empires[(int)transaction.EmpireIndex], Mathf.Abs(transaction.Price), SimulationProperties.EmpireMoney, true, 1);
        string message = string.Empty;
        // Types other than these four leave an empty format, so the line label ends up empty.
        if (transaction.Type == TradableTransactionType.Buyout)
        {
            message = AgeLocalizer.Instance.LocalizeString("%MarketplaceExchangeInfoBuyLine");
        }
        else if (transaction.Type == TradableTransactionType.Sellout)
        {
            message = AgeLocalizer.Instance.LocalizeString("%MarketplaceExchangeInfoSellLine");
        }
        else if (transaction.Type == TradableTransactionType.Ban)
        {
            message = AgeLocalizer.Instance.LocalizeString("%MarketplaceExchangeInfoBanLine");
        }
        else if (transaction.Type == TradableTransactionType.Unban)
        {
            message = AgeLocalizer.Instance.LocalizeString("%MarketplaceExchangeInfoUnbanLine");
        }
        AgePrimitiveLabel lineLabel = tableItem.GetComponent<AgePrimitiveLabel>();
        lineLabel.Text = string.Format(message, transactionEmpire, quantityAndName, priceText);
        lineLabel.AgeTransform.Y = this.ExchangeLinesContainer.Height;
        this.ExchangeLinesContainer.Height += lineLabel.AgeTransform.Height;
    }

    private string GetTransactionEmpire(TradableTransaction transaction)
    {
        string empireLabel = string.Empty;
        Empire empire = null;
        // The player's own transactions read "You"; both kinds get the faction symbol and the
        // empire's coloring.
        if (transaction.EmpireIndex == this.PlayerEmpire.Index)
        {
            empire = this.PlayerEmpire;
            empireLabel = "You";
        }
        else
        {
            empire = this.game.Empires[(int)transaction.EmpireIndex];
            empireLabel = empire.LocalizedName;
        }
        empireLabel = GuiEmpire.GetFactionSymbolString(empire, this.PlayerEmpire) + " " + empireLabel;
        return GuiEmpire.Colorize(empire, empireLabel);
    }

    private string GetTransactionQuantity(TradableTransaction transaction)
    {
        // Positive quantities are truncated and followed by a space, e.g. 2.7 gives "2 "; zero or
        // negative quantities show nothing.
        if (transaction.Quantity > 0f)
        {
            return (int)transaction.Quantity + " ";
        }
        return string.Empty;
    }

    private string GetTransactionTradabableName(TradableTransaction transaction)
    {
        // Tries the GuiElement title first, then the "%" key when the localizer returns something
        // other than the key, else keeps the raw reference name.
        string tradableName = transaction.ReferenceName;
        GuiElement guiElement;
        if (this.guiPanelHelper.TryGetGuiElement(transaction.ReferenceName, out guiElement))
        {
            tradableName = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
        }
        else
        {
            string localizedName = AgeLocalizer.Instance.LocalizeString("%" + transaction.ReferenceName);
            if (localizedName != "%" + transaction.ReferenceName)
            {
                tradableName = localizedName;
            }
        }
        return tradableName;
    }

    public Transform ExchangeLinePrefab;
    public AgeTransform AgeTransform;
    public AgePrimitiveLabel TurnTitleLabel;
    public AgeTransform RevenueGroup;
    public AgePrimitiveLabel RevenuePerTurnLabel;
    public AgeTransform ExchangeLinesContainer;

    private Game game;

    private IGuiPanelHelper guiPanelHelper;

    private AgeTransform.RefreshTableItem<TradableTransaction> setupTransactionLineDelegate;
}
