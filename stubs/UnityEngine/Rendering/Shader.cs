// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Shader. No shader
// program runs here: a shader is its name; the global properties and keywords are kept and given back.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		private static readonly ShaderProperties globals = new ShaderProperties();
		private static readonly HashSet<string> globalKeywords = new HashSet<string>();

		private Shader(string name)
		{
			this.name = name;
		}

		public bool isSupported
		{
			// A shader is always reported supported here, while the engine gives false when the
			// graphics card cannot run it.
			get { return true; }
		}

		public int renderQueue { get; set; } = 2000;

		public int maximumLOD { get; set; } = -1;

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		/// <summary>The shader of that name (one object a name: the shader programs themselves are not here).</summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			Shader shader;
			if (!shaders.TryGetValue(name, out shader) || IsNull(shader))
			{
				// Any name not seen before gets a new shader, so Find never gives null for a
				// non-empty name, unlike the engine, which gives null when no shader of that name
				// exists.
				shader = new Shader(name);
				shaders[name] = shader;
			}

			return shader;
		}

		public static int PropertyToID(string name)
		{
			return ShaderProperties.Id(name);
		}

		public static void EnableKeyword(string keyword)
		{
			globalKeywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			globalKeywords.Remove(keyword);
		}

		public static bool IsKeywordEnabled(string keyword)
		{
			return globalKeywords.Contains(keyword);
		}

		public static void SetGlobalFloat(string name, float value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalFloat(int nameID, float value) { globals.Set(nameID, value); }
		public static void SetGlobalInt(string name, int value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalInt(int nameID, int value) { globals.Set(nameID, value); }
		public static void SetGlobalColor(string name, Color value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalColor(int nameID, Color value) { globals.Set(nameID, value); }
		public static void SetGlobalVector(string name, Vector4 value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalVector(int nameID, Vector4 value) { globals.Set(nameID, value); }
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { globals.Set(nameID, value); }
		public static void SetGlobalTexture(string name, Texture value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalTexture(int nameID, Texture value) { globals.Set(nameID, value); }
		public static float GetGlobalFloat(string name) { return globals.GetFloat(PropertyToID(name)); }
		public static float GetGlobalFloat(int nameID) { return globals.GetFloat(nameID); }
		public static Color GetGlobalColor(string name) { return globals.Get(PropertyToID(name), Color.clear); }
		public static Color GetGlobalColor(int nameID) { return globals.Get(nameID, Color.clear); }
		public static Vector4 GetGlobalVector(string name) { return globals.Get(PropertyToID(name), Vector4.zero); }
		public static Vector4 GetGlobalVector(int nameID) { return globals.Get(nameID, Vector4.zero); }
		public static Matrix4x4 GetGlobalMatrix(string name) { return globals.Get(PropertyToID(name), Matrix4x4.identity); }
		public static Matrix4x4 GetGlobalMatrix(int nameID) { return globals.Get(nameID, Matrix4x4.identity); }
		public static Texture GetGlobalTexture(string name) { return globals.Get<Texture>(PropertyToID(name), null); }
		public static Texture GetGlobalTexture(int nameID) { return globals.Get<Texture>(nameID, null); }
	}
}
