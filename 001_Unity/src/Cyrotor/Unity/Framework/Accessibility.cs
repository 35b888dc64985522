namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Who a build (or a feature) is meant for, from the studio's own builds up to everyone. A feature
	/// whose level is below the application's is left out of it.
	/// </summary>
	public enum Accessibility
	{
		Internal = 0,
		PlayTest = 1,
		Alpha = 2,
		EngineerBeta = 3,
		Beta = 4,
		Public = 5,
		All = 6,
	}
}
