namespace Cyrotor.Unity.Options
{
	/// <summary>
	/// A numeric option, shown as a slider between its minimum and maximum values.
	/// </summary>
	public class OptionTypeSliderAttribute : OptionTypeAttribute
	{
		public OptionTypeSliderAttribute(string title)
			: base(title)
		{
			this.MaxValue = 1f;
			this.Increment = 0.1f;
		}

		public float MinValue { get; set; }

		public float MaxValue { get; set; }

		public float Increment { get; set; }
	}
}
