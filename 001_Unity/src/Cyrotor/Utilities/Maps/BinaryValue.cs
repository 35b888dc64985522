/*
 * Writes and reads one value of a map, choosing the encoding by the type code of T, with enums
 * handled as their underlying integer type. Write and Read must agree value for value. Primitives
 * go straight through BinaryWriter. Strings and StaticStrings are written as BinaryWriter strings,
 * with an empty string written in place of null. IBinarySerializable objects follow a bool that
 * says whether one is present. Any other type throws NotSupportedException on both sides.
 */
namespace Cyrotor.Utilities.Maps
{
	using System;
	using System.IO;
	using Cyrotor.IO;

	/// <summary>
	/// Writes and reads one value of a map: a primitive, a string or StaticString, or an
	/// IBinarySerializable object.
	/// </summary>
	internal static class BinaryValue
	{
		public static bool IsSerializable(Type type)
		{
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(StaticString) || typeof(IBinarySerializable).IsAssignableFrom(type);
		}

		public static void Write<T>(BinaryWriter writer, T value)
		{
			object boxed = value;
			// An enum is reduced to its underlying type, so an enum backed by short writes 2 bytes
			// and one backed by byte writes 1.
			Type type = typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T);
			if (typeof(T).IsEnum)
			{
				// Converts the boxed enum into a boxed value of its underlying type, so the cast
				// in the matching case below gets exactly that type.
				boxed = Convert.ChangeType(boxed, type);
			}

			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: writer.Write((bool)boxed); return;
				case TypeCode.Byte: writer.Write((byte)boxed); return;
				case TypeCode.SByte: writer.Write((sbyte)boxed); return;
				case TypeCode.Int16: writer.Write((short)boxed); return;
				case TypeCode.UInt16: writer.Write((ushort)boxed); return;
				case TypeCode.Int32: writer.Write((int)boxed); return;
				case TypeCode.UInt32: writer.Write((uint)boxed); return;
				case TypeCode.Int64: writer.Write((long)boxed); return;
				case TypeCode.UInt64: writer.Write((ulong)boxed); return;
				case TypeCode.Single: writer.Write((float)boxed); return;
				case TypeCode.Double: writer.Write((double)boxed); return;
				case TypeCode.Char: writer.Write((char)boxed); return;
				// A null string is written as empty, so it reads back as "" rather than null.
				case TypeCode.String: writer.Write((string)boxed ?? string.Empty); return;
			}

			if (type == typeof(StaticString))
			{
				// Written like a string, with empty text in place of null, so Read can rebuild it
				// from ReadString.
				writer.Write((string)(StaticString)boxed ?? string.Empty);
				return;
			}

			IBinarySerializable serializable = boxed as IBinarySerializable;
			if (serializable != null)
			{
				// The true flag tells Read that object data follows and an instance must be
				// created.
				writer.Write(true);
				serializable.Serialize(writer);
				return;
			}

			// A null IBinarySerializable writes only a false flag; Read then leaves the value
			// null.
			if (boxed == null && typeof(IBinarySerializable).IsAssignableFrom(type))
			{
				writer.Write(false);
				return;
			}

			throw new NotSupportedException(string.Format("A map of {0} cannot be written.", typeof(T)));
		}

		public static T Read<T>(BinaryReader reader)
		{
			Type type = typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T);
			object value = null;
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: value = reader.ReadBoolean(); break;
				case TypeCode.Byte: value = reader.ReadByte(); break;
				case TypeCode.SByte: value = reader.ReadSByte(); break;
				case TypeCode.Int16: value = reader.ReadInt16(); break;
				case TypeCode.UInt16: value = reader.ReadUInt16(); break;
				case TypeCode.Int32: value = reader.ReadInt32(); break;
				case TypeCode.UInt32: value = reader.ReadUInt32(); break;
				case TypeCode.Int64: value = reader.ReadInt64(); break;
				case TypeCode.UInt64: value = reader.ReadUInt64(); break;
				case TypeCode.Single: value = reader.ReadSingle(); break;
				case TypeCode.Double: value = reader.ReadDouble(); break;
				case TypeCode.Char: value = reader.ReadChar(); break;
				case TypeCode.String: value = reader.ReadString(); break;
				default:
					if (type == typeof(StaticString))
					{
						value = (StaticString)reader.ReadString();
					}
					else if (typeof(IBinarySerializable).IsAssignableFrom(type))
					{
						// When the flag is false, value stays null and the cast at the end returns
						// null.
						if (reader.ReadBoolean())
						{
							// Needs a constructor without parameters; passing true lets it be
							// non-public.
							IBinarySerializable serializable = (IBinarySerializable)Activator.CreateInstance(type, true);
							serializable.Deserialize(reader);
							value = serializable;
						}
					}
					else
					{
						throw new NotSupportedException(string.Format("A map of {0} cannot be read.", typeof(T)));
					}

					break;
			}

			if (typeof(T).IsEnum)
			{
				// Rebuilds the enum from the integer read as its underlying type.
				return (T)Enum.ToObject(typeof(T), value);
			}

			return (T)value;
		}
	}
}
