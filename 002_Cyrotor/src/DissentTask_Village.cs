using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The dissent of one village, asked by a dissent request: once the empire's accounts have
/// validated the request, the task posts the village's dissent through the AI's controller; the
/// request is obtained when the server takes the order, and fails when the server refuses it or
/// the village may no longer rise (it is gone or no longer pacified). Each new turn a request
/// still waiting has the task tick again.
/// </summary>
public class DissentTask_Village : DissentTask
{
	public DissentTask_Village(Empire owner, DissentRequest request) : base(owner)
	{
		base.AssociateRequest = request;
		base.State = TickableState.NeedTick;
	}

	public override void Behave()
	{
		if (base.AssociateRequest == null)
		{
			base.State = TickableState.NoTick;
			return;
		}
		Village village = this.GetVillage();
		if (village == null || !village.HasBeenPacified)
		{
			base.AssociateRequest.SetFailedToObtain();
			base.State = TickableState.NoTick;
			return;
		}
		if (base.AssociateRequest.EvaluationState != EvaluableMessage.EvaluableMessageState.Validate || base.Owner.PlayerControllers.AI == null)
		{
			return;
		}
		base.State = TickableState.NoTick;
		Ticket ticket;
		base.Owner.PlayerControllers.AI.PostOrder(new OrderDissentVillage(base.Owner.Index, village.WorldPosition), out ticket, this.OrderDissentVillage_TicketRaised);
	}

	public override void NewTurn(AILayer_Dissent dissentLayer)
	{
		if (base.AssociateRequest != null && base.AssociateRequest.IsValidForNewTurn())
		{
			base.State = TickableState.NeedTick;
		}
	}

	public override void DisplayDebug()
	{
		Diagnostics.Log("Dissent task of empire #{0}: {1} ({2})", base.Owner.Index, (base.AssociateRequest != null) ? base.AssociateRequest.Summary(base.Owner, null) : "no request", base.State);
	}

	/// <summary>
	/// The request's village, found in the game's entities.
	/// </summary>
	private Village GetVillage()
	{
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IGameEntityRepositoryService>() : null;
		IGameEntity gameEntity;
		if (gameEntityRepositoryService == null || !gameEntityRepositoryService.TryGetValue(base.AssociateRequest.VillageGuid, out gameEntity))
		{
			return null;
		}
		return gameEntity as Village;
	}

	private void OrderDissentVillage_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed)
		{
			base.AssociateRequest.SetObtained();
		}
		else
		{
			base.AssociateRequest.SetFailedToObtain();
		}
	}
}
