/*
 * Pairs a quest solver definition with a chosen duration and a timer that starts at zero.
 */
using Cyrotor;
using Cyrotor.Collections;

public class AIQuestSolver
{
	public AIQuestSolver(AIQuestSolverDefinition definition, int duration)
	{
		QuestSolverDefinition = definition;
		Timer = 0;
		ChosenDuration = duration;
	}

	public int ChosenDuration { get; set; }

	public AIQuestSolverDefinition QuestSolverDefinition { get; set; }

	public int Timer { get; set; }
}
