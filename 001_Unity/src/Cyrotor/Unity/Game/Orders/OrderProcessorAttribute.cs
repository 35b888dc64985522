namespace Cyrotor.Unity.Game.Orders
{
	using System;

	/// <summary>
	/// Declares that a class processes orders of a type. The name gives the methods that do it:
	/// "{Name}Preprocessor" (bool, optional) and "{Name}Processor" (IEnumerator).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class OrderProcessorAttribute : Attribute
	{
		public OrderProcessorAttribute(Type orderType, string name)
		{
			if (orderType == null)
			{
				throw new ArgumentNullException("orderType");
			}

			this.OrderType = orderType;
			this.Name = name;
		}

		public string Name { get; private set; }

		public Type OrderType { get; private set; }

		public string PreprocessorMethodName
		{
			get
			{
				return this.Name + "Preprocessor";
			}
		}

		public string ProcessorMethodName
		{
			get
			{
				return this.Name + "Processor";
			}
		}
	}
}
