/// <summary>
/// Mutable holder for one integer value, first set by the constructor.
/// </summary>
public class QuestRegisterVariable
{
    public QuestRegisterVariable(int value)
    {
        Value = value;
    }

    public int Value { get; set; }
}
