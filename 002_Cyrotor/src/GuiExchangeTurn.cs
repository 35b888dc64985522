/// <summary>
/// Gathers the trade transactions of one turn and, as each is added, adds the toll fee that the
/// player's treasury reports for it to Revenue. Fees are counted only while the player empire may
/// collect toll fees.
/// </summary>
public class GuiExchangeTurn
{
	// Methods
	public GuiExchangeTurn(int turn, Empire playerEmpire)
	{
		this.Turn = turn;
		this.Revenue = 0f;
		this.PlayerEmpire = playerEmpire;
		this.Transactions = new System.Collections.Generic.List<TradableTransaction>();
	}
	
	
	// Properties
	public int Turn { get; private set; }
	
	public float Revenue { get; private set; }
	
	public System.Collections.Generic.List<TradableTransaction> Transactions { get; private set; }
	
	private Empire PlayerEmpire { get; set; }
	
	// Methods
	public void Add(TradableTransaction transaction)
	{
		this.Transactions.Add(transaction);
		if (DepartmentOfTheInterior.CanCollectTollFeeOnTransactions(this.PlayerEmpire))
		{
			DepartmentOfTheTreasury agency = this.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
			this.Revenue += agency.GetRovingClansTollFee(transaction);
		}
	}
}
