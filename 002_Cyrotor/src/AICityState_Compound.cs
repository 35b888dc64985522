/// <summary>
/// Empty class with no members or behavior.
/// </summary>
public class AICityState_Compound
{
}
