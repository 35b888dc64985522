// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's asset types TextAsset and Sprite,
// and for UnityEngine.Resources with its ResourcesAPI. No asset of the game's is here: Resources.Load finds none and
// returns null, unless the program has set ResourcesAPI.overrideAPI, through which the engine lets a program answer
// Resources.Load itself.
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
		/// <summary>The asset at the path in the game's Resources, through the active ResourcesAPI.</summary>
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			return ResourcesAPI.ActiveAPI.Load(path, systemTypeInstance);
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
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

	/// <summary>
	/// What Resources.Load calls: the engine's own (it finds no asset here), or the one a program sets as overrideAPI.
	/// </summary>
	public class ResourcesAPI
	{
		private static readonly ResourcesAPI DefaultAPI = new ResourcesAPI();

		protected internal ResourcesAPI()
		{
		}

		public static ResourcesAPI overrideAPI { get; set; }

		internal static ResourcesAPI ActiveAPI
		{
			get { return overrideAPI ?? DefaultAPI; }
		}

		/// <summary>The asset at the path in the game's Resources: none is here, so null.</summary>
		protected internal virtual Object Load(string path, Type systemTypeInstance)
		{
			return null;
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
