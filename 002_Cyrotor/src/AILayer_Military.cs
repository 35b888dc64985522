/// <summary>
/// The layer of an empire's AI that weighs its military needs; the intelligence helper fills army
/// requests on its behalf (IIntelligenceAIHelper.FillArmyPattern).
/// </summary>
public class AILayer_Military : AILayer
{
}
