namespace Cyrotor.Unity.Options
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// One option of a settings service: a property of the service's interface that carries an
	/// <see cref="OptionTypeAttribute"/>. A value set on a latent option waits for <see cref="Commit"/>;
	/// any other is written to the service at once. <see cref="Store"/> and <see cref="Restore"/> keep
	/// and bring back the service's value (the options panel's cancel).
	/// </summary>
	public class Option
	{
		private object pendingValue;

		private bool hasPendingValue;

		private object storedValue;

		private bool hasStoredValue;

		public Option(IService serviceProvider, PropertyInfo propertyInfo, OptionTypeAttribute optionTypeAttribute, bool constrained)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}

			if (propertyInfo == null)
			{
				throw new ArgumentNullException("propertyInfo");
			}

			this.ServiceProvider = serviceProvider;
			this.PropertyInfo = propertyInfo;
			this.OptionTypeAttribute = optionTypeAttribute;
			this.Constrained = constrained;
		}

		public bool Constrained { get; private set; }

		public OptionTypeAttribute OptionTypeAttribute { get; private set; }

		public PropertyInfo PropertyInfo { get; private set; }

		public string PropertyName
		{
			get
			{
				return this.PropertyInfo.Name;
			}
		}

		public IService ServiceProvider { get; private set; }

		/// <summary>
		/// Gets the option's value (the one waiting for commit, if any) or sets it.
		/// </summary>
		public object Value
		{
			get
			{
				return this.GetValue();
			}

			set
			{
				object converted = Option.Convert(value, this.PropertyInfo.PropertyType);
				if (this.OptionTypeAttribute != null && this.OptionTypeAttribute.Latent)
				{
					this.pendingValue = converted;
					this.hasPendingValue = true;
				}
				else
				{
					this.PropertyInfo.SetValue(this.ServiceProvider, converted, null);
				}
			}
		}

		/// <summary>
		/// Lists the options that the service declares through <paramref name="typeOfServiceProvider"/> (an
		/// interface or class). The two flags take in the properties declared by the interfaces it derives
		/// from, and sort the options by priority. Options whose constraint hides them are left out.
		/// </summary>
		public static Option[] GetOptions(IService serviceProvider, Type typeOfServiceProvider, bool inherited, bool sortByPriority)
		{
			if (serviceProvider == null || typeOfServiceProvider == null)
			{
				return new Option[0];
			}

			List<Type> types = new List<Type> { typeOfServiceProvider };
			if (inherited)
			{
				types.AddRange(typeOfServiceProvider.GetInterfaces());
			}

			List<Option> options = new List<Option>();
			foreach (Type type in types)
			{
				foreach (PropertyInfo propertyInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					OptionTypeAttribute optionTypeAttribute = (OptionTypeAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(OptionTypeAttribute), true);
					if (optionTypeAttribute == null)
					{
						continue;
					}

					bool constrained = Attribute.IsDefined(propertyInfo, typeof(OptionTypeConstrainedAttribute), true);
					Option option = new Option(serviceProvider, propertyInfo, optionTypeAttribute, constrained);
					if (constrained && (option.CheckConstraint() & OptionTypeConstrainedResult.Hidden) == OptionTypeConstrainedResult.Hidden)
					{
						continue;
					}

					options.Add(option);
				}
			}

			if (sortByPriority)
			{
				return options.OrderBy(option => option.OptionTypeAttribute.Priority).ToArray();
			}

			return options.ToArray();
		}

		/// <summary>
		/// Calls the service's "Check" + property name method. Without such a method the result is
		/// <see cref="OptionTypeConstrainedResult.ConstraintNotFound"/>. When the result has SetTrue, the
		/// option is set to true.
		/// </summary>
		public OptionTypeConstrainedResult CheckConstraint()
		{
			MethodInfo method = null;
			for (Type type = this.ServiceProvider.GetType(); type != null && method == null; type = type.BaseType)
			{
				method = type.GetMethod("Check" + this.PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}

			if (method == null || method.ReturnType != typeof(OptionTypeConstrainedResult))
			{
				return OptionTypeConstrainedResult.ConstraintNotFound;
			}

			OptionTypeConstrainedResult result = (OptionTypeConstrainedResult)method.Invoke(this.ServiceProvider, null);
			if ((result & OptionTypeConstrainedResult.SetTrue) == OptionTypeConstrainedResult.SetTrue && this.PropertyInfo.PropertyType == typeof(bool))
			{
				this.PropertyInfo.SetValue(this.ServiceProvider, true, null);
				this.hasPendingValue = false;
			}

			return result;
		}

		/// <summary>
		/// Writes the value waiting on a latent option to the service; returns whether it changed the
		/// service's value.
		/// </summary>
		public bool Commit()
		{
			if (!this.hasPendingValue)
			{
				return false;
			}

			object current = this.PropertyInfo.GetValue(this.ServiceProvider, null);
			object value = this.pendingValue;
			this.hasPendingValue = false;
			this.pendingValue = null;
			if (object.Equals(current, value))
			{
				return false;
			}

			this.PropertyInfo.SetValue(this.ServiceProvider, value, null);
			return true;
		}

		public object GetValue()
		{
			if (this.hasPendingValue)
			{
				return this.pendingValue;
			}

			return this.PropertyInfo.GetValue(this.ServiceProvider, null);
		}

		public T GetValue<T>()
		{
			return (T)Option.Convert(this.GetValue(), typeof(T));
		}

		/// <summary>
		/// Writes back the value kept by <see cref="Store"/> and drops any value waiting for commit.
		/// </summary>
		public void Restore()
		{
			this.hasPendingValue = false;
			this.pendingValue = null;
			if (this.hasStoredValue)
			{
				this.PropertyInfo.SetValue(this.ServiceProvider, this.storedValue, null);
			}
		}

		/// <summary>
		/// Keeps the service's current value for <see cref="Restore"/>.
		/// </summary>
		public void Store()
		{
			this.storedValue = this.PropertyInfo.GetValue(this.ServiceProvider, null);
			this.hasStoredValue = true;
		}

		private static object Convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}

			if (type.IsEnum)
			{
				return Enum.Parse(type, value.ToString(), true);
			}

			return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
