// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's asset types TextAsset and Sprite,
// and for UnityEngine.Resources. No asset of the game's is here: Resources.Load finds none and returns null.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] data;

		public TextAsset() : this(string.Empty)
		{
		}

		public TextAsset(string text)
		{
			this.data = Encoding.UTF8.GetBytes(text ?? string.Empty);
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(this.data); }
		}

		public byte[] bytes
		{
			get { return (byte[])this.data.Clone(); }
		}

		public override string ToString()
		{
			return this.text;
		}
	}

	public sealed class Sprite : Object
	{
		private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			this.texture = texture;
			this.rect = rect;
			this.pivot = pivot;
			this.pixelsPerUnit = pixelsPerUnit;
		}

		public Texture2D texture { get; private set; }

		public Rect rect { get; private set; }

		public Rect textureRect
		{
			get { return this.rect; }
		}

		public Vector2 pivot { get; private set; }

		public float pixelsPerUnit { get; private set; }

		public Bounds bounds
		{
			get
			{
				Vector2 size = this.rect.size / this.pixelsPerUnit;
				Vector2 center = (this.rect.size * 0.5f - this.pivot) / this.pixelsPerUnit;
				return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);
		}
	}

	public static class Resources
	{
		/// <summary>The asset at the path in the game's Resources: none is here, so null.</summary>
		public static Object Load(string path)
		{
			return null;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return null;
		}

		public static Object[] LoadAll(string path)
		{
			return new Object[0];
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return new T[0];
		}

		/// <summary>Every live object of the type, active or not (the assets made while the game runs).</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Object.FindAll(type).ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object found in Object.FindAll(typeof(T)))
			{
				result.Add((T)found);
			}

			return result.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}

		/// <summary>Frees the assets nothing refers to: the runtime's collector does that here.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			GC.Collect();
			return new AsyncOperation();
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone
		{
			get { return true; }
		}

		public float progress
		{
			get { return 1f; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;
	}
}
