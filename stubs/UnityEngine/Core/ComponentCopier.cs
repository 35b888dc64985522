// Part of the engine stand-in (stubs/UnityEngine): how Object.Instantiate copies a component's values into its
// clone, as the engine does (not a type of the engine's API): a script's serialized fields (public or
// [SerializeField], not [NonSerialized]), an engine component's values; references to objects of the copied
// hierarchy point to their clones.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ComponentCopier
	{
		private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Copy(Component original, Component clone, Dictionary<Object, Object> clones)
		{
			Transform transform = original as Transform;
			if ((object)transform != null)
			{
				((Transform)clone).CopyLocalValues(transform);
				return;
			}

			bool script = original is MonoBehaviour;
			for (Type type = original.GetType(); type != null && type != typeof(Component) && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(FieldFlags))
				{
					if (field.IsInitOnly || field.IsLiteral)
					{
						continue;
					}

					if (script && !IsSerialized(field))
					{
						continue;
					}

					field.SetValue(clone, CopyValue(field.GetValue(original), clones));
				}
			}

			Behaviour behaviour = original as Behaviour;
			if ((object)behaviour != null)
			{
				((Behaviour)clone).enabled = behaviour.enabled;
			}
		}

		private static bool IsSerialized(FieldInfo field)
		{
			if ((field.Attributes & FieldAttributes.NotSerialized) != 0)
			{
				return false;
			}

			return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
		}

		private static object CopyValue(object value, Dictionary<Object, Object> clones)
		{
			Object engineObject = value as Object;
			if ((object)engineObject != null)
			{
				Object clone;
				return clones.TryGetValue(engineObject, out clone) ? clone : engineObject;
			}

			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				if (array.Rank == 1)
				{
					for (int index = 0; index < copy.Length; index++)
					{
						Object element = copy.GetValue(index) as Object;
						if ((object)element != null)
						{
							copy.SetValue(CopyValue(element, clones), index);
						}
					}
				}

				return copy;
			}

			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, clones));
				}

				return copy;
			}

			// Any other value, such as an instance of a [Serializable] class or a Dictionary, is
			// returned as is, so the clone shares it; Unity gives the clone its own copy of a
			// serializable class and does not copy a Dictionary at all.
			return value;
		}
	}
}
