/// <summary>
/// Winner kind of a global quest: First or Participants, with Invalid at zero.
/// </summary>
public enum GlobalQuestWinner
{
	Invalid,
	First,
	Participants
}
