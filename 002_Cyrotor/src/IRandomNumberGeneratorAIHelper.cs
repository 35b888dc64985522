/*
 * Random numbers for the AI, drawn within a min and max range, as float or as int.
 */
using Cyrotor.Unity.Framework;

public interface IRandomNumberGeneratorAIHelper : IService
{
  float Range(float min, float max);

  int Range(int min, int max);
}
