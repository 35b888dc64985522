/*
 * Lets TypeConverter users turn a string into a StaticString and a StaticString into a string. All
 * other source and target types are passed to the base TypeConverter.
 */
namespace Cyrotor.Xml.Serialization
{
	using System;
	using System.ComponentModel;
	using System.Globalization;

	/// <summary>
	/// Converts a StaticString to the text it is serialized as, and back.
	/// </summary>
	public class StaticStringConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				// Only strings are handled here; a null or non-string value gives null from the as
				// and falls through to the base.
				return (StaticString)text;
			}

			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				// Because of the as, a value of another type reaches the string conversion as
				// null.
				return (string)(value as StaticString);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
