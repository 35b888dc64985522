/// <summary>
/// Each client's tick of the armies' journeys: while its state processes orders, the empires'
/// departments of transportation end the legs that arrived and start the next ones.
/// </summary>
public partial class GameClient
{
	public override void Update()
	{
		base.Update();
		GameClientState gameClientState = this.CurrentState as GameClientState;
		if (gameClientState == null || !gameClientState.CanProcessOrder || this.Game == null || this.Game.Empires == null)
		{
			return;
		}
		for (int index = 0; index < this.Game.Empires.Length; index++)
		{
			DepartmentOfTransportation departmentOfTransportation = (this.Game.Empires[index] != null) ? this.Game.Empires[index].GetAgency<DepartmentOfTransportation>() : null;
			if (departmentOfTransportation != null)
			{
				departmentOfTransportation.UpdateGoToInstructions(global::Game.Time);
			}
		}
	}
}
