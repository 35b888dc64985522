/*
 * Initialize uses reflection on the target's class and its bases to find the preprocessor and
 * processor methods the attribute names. Preprocess and Process then invoke them on the target
 * with an order. A method that is not found leaves its step absent: preprocessing passes and
 * processing returns null.
 */
namespace Cyrotor.Unity.Game.Orders
{
	using System;
	using System.Collections;
	using System.Reflection;

	/// <summary>
	/// Binds an OrderProcessorAttribute to the methods of the object that declares it.
	/// </summary>
	public class OrderProcessorInfo
	{
		private const BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		public OrderProcessorAttribute Attribute { get; private set; }

		public object Target { get; private set; }

		public MethodInfo Preprocessor { get; private set; }

		public MethodInfo Processor { get; private set; }

		public void Initialize(object target, OrderProcessorAttribute attribute)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			if (attribute == null)
			{
				throw new ArgumentNullException("attribute");
			}

			this.Target = target;
			this.Attribute = attribute;
			this.Preprocessor = OrderProcessorInfo.FindMethod(target.GetType(), attribute.PreprocessorMethodName, attribute.OrderType);
			this.Processor = OrderProcessorInfo.FindMethod(target.GetType(), attribute.ProcessorMethodName, attribute.OrderType);
		}

		/// <summary>
		/// Runs the preprocessor; an order type without one passes.
		/// </summary>
		public bool Preprocess(Order order)
		{
			if (this.Preprocessor == null)
			{
				return true;
			}

			object result = this.Preprocessor.Invoke(this.Target, new object[] { order });
			// A preprocessor returning anything other than a bool counts as passing, including a
			// void one, which returns null.
			return !(result is bool) || (bool)result;
		}

		/// <summary>
		/// Returns the processor's coroutine, or null when there is none.
		/// </summary>
		public IEnumerator Process(Order order)
		{
			if (this.Processor == null)
			{
				return null;
			}

			return this.Processor.Invoke(this.Target, new object[] { order }) as IEnumerator;
		}

		private static MethodInfo FindMethod(Type type, string name, Type orderType)
		{
			// Searching declared-only from the target's class upward finds a method in a derived
			// class before one of the same name in a base.
			for (Type current = type; current != null; current = current.BaseType)
			{
				MethodInfo[] methods = current.GetMethods(MethodFlags | BindingFlags.DeclaredOnly);
				for (int index = 0; index < methods.Length; index++)
				{
					if (methods[index].Name != name)
					{
						continue;
					}

					ParameterInfo[] parameters = methods[index].GetParameters();
					// The parameter must accept the order type. A method taking Order matches any
					// derived order type, but one taking a derived type does not match Order.
					if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(orderType))
					{
						return methods[index];
					}
				}
			}

			return null;
		}
	}
}
