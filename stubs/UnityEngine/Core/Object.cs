// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Object, the base of
// every engine object. As in the engine, a destroyed object compares equal to null (==, != and the bool conversion).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		private static int nextInstanceID;
		private static readonly List<WeakReference<Object>> liveObjects = new List<WeakReference<Object>>();

		private int instanceID;
		private string objectName;

		public Object()
		{
			this.instanceID = Interlocked.Increment(ref nextInstanceID);
			lock (liveObjects)
			{
				if (liveObjects.Count > 1024 && (liveObjects.Count & 1023) == 0)
				{
					liveObjects.RemoveAll(reference => !reference.TryGetTarget(out Object target) || target.IsDestroyed);
				}

				liveObjects.Add(new WeakReference<Object>(this));
			}
		}

		public string name
		{
			get { return this.GetName(); }
			set { this.SetName(value); }
		}

		public HideFlags hideFlags { get; set; }

		internal bool IsDestroyed { get; private set; }

		internal bool DontDestroy { get; set; }

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}

			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if (otherObject == null && other != null)
			{
				return false;
			}

			return this == otherObject;
		}

		public override int GetHashCode()
		{
			return this.instanceID;
		}

		public int GetInstanceID()
		{
			return this.instanceID;
		}

		public override string ToString()
		{
			return this.name + " (" + this.GetType().FullName + ")";
		}

		public static Object Instantiate(Object original)
		{
			CheckOriginal(original);
			return original.CloneObject(null, false);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Instantiate(original, parent, false);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			CheckOriginal(original);
			return original.CloneObject(parent, instantiateInWorldSpace);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Instantiate(original, position, rotation, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			CheckOriginal(original);
			Object clone = original.CloneObject(parent, true);
			Transform transform = ClonedTransform(clone);
			if (transform != null)
			{
				transform.SetPositionAndRotation(position, rotation);
			}

			return clone;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		/// <summary>Destroys the object at the end of the current frame's update (after t seconds if t is above 0).</summary>
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}

			Engine.ScheduleDestroy(obj, t);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		[Obsolete("use Object.Destroy instead.")]
		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		[Obsolete("use Object.Destroy instead.")]
		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored here, so any object is destroyed, while Unity refuses
		/// to destroy an asset unless it is true and logs an error instead.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
			{
				return;
			}

			obj.DestroyNow();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target))
			{
				return;
			}

			GameObject gameObject = target as GameObject;
			if ((object)gameObject == null && target is Component)
			{
				gameObject = ((Component)target).gameObject;
			}

			if ((object)gameObject != null)
			{
				// A component or a child game object marks its root game object here, while Unity
				// only accepts root game objects (or components on them) and for anything else
				// logs a warning and does nothing.
				gameObject.transform.root.gameObject.DontDestroy = true;
			}

			target.DontDestroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] objects = FindObjectsOfType(type);
			return objects.Length > 0 ? objects[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		/// <summary>The live objects of the type that are active (components of active game objects).</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (Object candidate in FindAll(type))
			{
				GameObject gameObject = candidate as GameObject;
				Component component = candidate as Component;
				if ((object)gameObject != null && !gameObject.activeInHierarchy)
				{
					continue;
				}

				if ((object)component != null && !component.gameObject.activeInHierarchy)
				{
					continue;
				}

				result.Add(candidate);
			}

			return result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] objects = FindObjectsOfType(typeof(T));
			T[] result = new T[objects.Length];
			for (int index = 0; index < objects.Length; index++)
			{
				result[index] = (T)objects[index];
			}

			return result;
		}

		/// <summary>Every live object of the type, active or not, in the order they were made.</summary>
		internal static List<Object> FindAll(Type type)
		{
			List<Object> result = new List<Object>();
			lock (liveObjects)
			{
				foreach (WeakReference<Object> reference in liveObjects)
				{
					Object target;
					if (reference.TryGetTarget(out target) && !target.IsDestroyed && type.IsInstanceOfType(target))
					{
						result.Add(target);
					}
				}
			}

			return result;
		}

		internal static bool IsNull(Object obj)
		{
			return (object)obj == null || obj.IsDestroyed;
		}

		internal virtual string GetName()
		{
			return this.objectName;
		}

		internal virtual void SetName(string value)
		{
			this.objectName = value;
		}

		/// <summary>Makes a copy of the object: assets copy their values; game objects and components their hierarchy.</summary>
		internal virtual Object CloneObject(Transform parent, bool worldPositionStays)
		{
			Object clone = (Object)this.MemberwiseClone();
			clone.ResetIdentity();
			clone.name = this.name + "(Clone)";
			clone.CopyFrom(this);
			return clone;
		}

		/// <summary>After a memberwise copy: lets a copy own what must not be shared (arrays, dictionaries).</summary>
		internal virtual void CopyFrom(Object original)
		{
		}

		/// <summary>Destroys the object now: game objects and components run their callbacks first.</summary>
		internal virtual void DestroyNow()
		{
			this.MarkDestroyed();
		}

		internal void MarkDestroyed()
		{
			this.IsDestroyed = true;
		}

		private void ResetIdentity()
		{
			this.instanceID = Interlocked.Increment(ref nextInstanceID);
			this.IsDestroyed = false;
			this.DontDestroy = false;
			lock (liveObjects)
			{
				liveObjects.Add(new WeakReference<Object>(this));
			}
		}

		private static void CheckOriginal(Object original)
		{
			if (IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
		}

		private static Transform ClonedTransform(Object clone)
		{
			GameObject gameObject = clone as GameObject;
			if ((object)gameObject != null)
			{
				return gameObject.transform;
			}

			Component component = clone as Component;
			return (object)component != null ? component.transform : null;
		}
	}
}
