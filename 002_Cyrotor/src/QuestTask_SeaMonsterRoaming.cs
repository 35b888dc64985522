/// <summary>
/// An army task that creates and initializes its QuestBehavior_SeaMonsterRoaming on construction
/// and always reports itself valid.
/// </summary>
public class QuestTask_SeaMonsterRoaming : ArmyTask
{
    public QuestTask_SeaMonsterRoaming()
    {
        Behavior = new QuestBehavior_SeaMonsterRoaming();
        Behavior.Initialize();
    }
    public override bool CheckValidity()
    {
        return true;
    }
}
