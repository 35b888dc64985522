/*
 * Adds timed boosters to a city action. CanExecute additionally requires every referenced booster
 * definition to exist. Execute turns the references into booster declarations lasting Duration and
 * posts one order to buy and activate them on the infiltrated city.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor;

public class InfiltrationActionOnCity_Booster : InfiltrationActionOnCity, IInfiltrationActionWithBooster
{
	[XmlElement("BoosterReference")]
	public Cyrotor.Unity.Xml.XmlNamedReference[] BoosterReferences { get; set; }

	[XmlAttribute]
	public int Duration { get; set; }

	/// <summary>
	/// Runs the base checks first; after that, a single missing booster definition is a system
	/// error. A missing database or null references pass.
	/// </summary>
	public override bool CanExecute(Cyrotor.Unity.Simulation.Advanced.InterpreterContext context, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(context, ref failureFlags, parameters))
		{
			return false;
		}
		if (this.BoosterReferences != null)
		{
			IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
			if (database != null)
			{
				BoosterDefinition definition;
				for (int i = 0; i < this.BoosterReferences.Length; i++)
				{
					if (!database.TryGetValue(this.BoosterReferences[i].Name, out definition))
					{
						failureFlags.Add(NoCanDoWhileSystemError);
						return false;
					}
				}
			}
		}
		return true;
	}
	
	public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, System.EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if (playerController != null)
		{
			IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
			if (database != null)
			{
				List<OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration> boosterDeclarations = new List<OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration>();
				BoosterDefinition definition;
				// Unknown references are skipped here rather than failing.
				for (int i = 0; this.BoosterReferences != null && i < this.BoosterReferences.Length; i++)
				{
					if (database.TryGetValue(this.BoosterReferences[i].Name, out definition))
					{
						boosterDeclarations.Add(new OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration(definition.Name, this.Duration));
					}
				}
				// No order is posted when no reference resolved. The method then returns false
				// with a null ticket, as it also does without a player controller or database.
				if (boosterDeclarations.Count > 0)
				{
					OrderBuyoutAndActivateBoosterByInfiltration order = new OrderBuyoutAndActivateBoosterByInfiltration(playerController.Empire.Index, this.Name, infiltratedCity.GUID, boosterDeclarations.ToArray());
					playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
					return true;
				}
			}
		}
		return false;
	}
}
