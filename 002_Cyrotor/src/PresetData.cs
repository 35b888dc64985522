/*
 * A mutable score record for one weather preset: name, weather modifiers and a score that starts
 * at 0 and is reset and refilled on each weather-control pass.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class PresetData
{
	public PresetData()
	{
		this.CurrentScore = new HeuristicValue(0f);
	}

	public StaticString PresetName { get; set; }

	public AIParameter.AIModifier[] WeatherImportance { get; set; }

	public HeuristicValue CurrentScore { get; set; }
}
