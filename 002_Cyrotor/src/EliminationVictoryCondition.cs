using System.Linq;

/// <summary>
/// Met by a major empire still in the game when every other major empire of the game has been
/// eliminated (a game of a single major empire has no rival to eliminate). Evaluated with the
/// empire and the game.
/// </summary>
public class EliminationVictoryCondition : VictoryCondition
{
	public override bool Evaluate(params object[] parameters)
	{
		MajorEmpire majorEmpire = (parameters != null && parameters.Length > 0) ? parameters[0] as MajorEmpire : null;
		global::Game game = (parameters != null && parameters.Length > 1) ? parameters[1] as global::Game : null;
		if (majorEmpire == null || majorEmpire.IsEliminated || game == null || game.Empires == null)
		{
			return false;
		}

		MajorEmpire[] rivals = game.Empires.OfType<MajorEmpire>().Where((MajorEmpire match) => match != majorEmpire).ToArray();
		return rivals.Length > 0 && rivals.All((MajorEmpire match) => match.IsEliminated);
	}
}
