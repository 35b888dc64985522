/*
 * Supplies random numbers to the AI as a registered service, backed by one System.Random created
 * without a seed during Initialize.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;

public class RandomNumberGeneratorAIHelper : AIHelper, IRandomNumberGeneratorAIHelper, IService
{
	private Random randomNumberGenerator;

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.randomNumberGenerator = new Random();
		serviceContainer.AddService<IRandomNumberGeneratorAIHelper>(this);
		yield break;
	}

	public float Range(float min, float max)
	{
		// Reversed bounds are logged and swapped, so Range(5, 2) is handled as Range(2, 5).
		if (max < min)
		{
			Diagnostics.LogWarning("Minimum value {0} is greater than maximum value {1}.", new object[]
			{
				min,
				max
			});
			float previousMax = max;
			max = min;
			min = previousMax;
		}
		Diagnostics.Assert(this.randomNumberGenerator != null);
		return min + (max - min) * (float)this.randomNumberGenerator.NextDouble();
	}

	public int Range(int min, int max)
	{
		// Next excludes max, so Range(0, 3) returns 0, 1 or 2; reversed bounds are not swapped
		// here.
		return this.randomNumberGenerator.Next(min, max);
	}

	public override void Release()
	{
		base.Release();
		this.randomNumberGenerator = null;
	}
}
