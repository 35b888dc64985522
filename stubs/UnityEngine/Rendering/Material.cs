// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Material: its shader,
// properties and keywords are kept and given back (nothing is drawn with it). A property exists once it is set.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private static readonly int ColorId = Shader.PropertyToID("_Color");
		private static readonly int MainTextureId = Shader.PropertyToID("_MainTex");

		private ShaderProperties properties = new ShaderProperties();
		private Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();
		private Dictionary<int, Vector2> textureScales = new Dictionary<int, Vector2>();
		private HashSet<string> keywords = new HashSet<string>();
		private int queue = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
			this.name = string.Empty;
		}

		public Material(Material source)
		{
			this.name = source.name;
			this.shader = source.shader;
			this.CopyPropertiesFromMaterial(source);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return this.GetColor(ColorId); }
			set { this.SetColor(ColorId, value); }
		}

		public Texture mainTexture
		{
			get { return this.GetTexture(MainTextureId); }
			set { this.SetTexture(MainTextureId, value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return this.GetTextureOffset(MainTextureId); }
			set { this.SetTextureOffset(MainTextureId, value); }
		}

		public Vector2 mainTextureScale
		{
			get { return this.GetTextureScale(MainTextureId); }
			set { this.SetTextureScale(MainTextureId, value); }
		}

		public int renderQueue
		{
			get { return this.queue >= 0 ? this.queue : (IsNull(this.shader) ? 2000 : this.shader.renderQueue); }
			set { this.queue = value; }
		}

		public string[] shaderKeywords
		{
			get { return new List<string>(this.keywords).ToArray(); }
			set { this.keywords = new HashSet<string>(value ?? new string[0]); }
		}

		/// <summary>
		/// Always 1 in this stub, so SetPass accepts only pass 0; in Unity this is the number of
		/// passes in the shader.
		/// </summary>
		public int passCount
		{
			get { return 1; }
		}

		/// <summary>
		/// Here a property exists only once it has been set on this material, whereas Unity's
		/// HasProperty answers by whether the shader declares it.
		/// </summary>
		public bool HasProperty(string propertyName) { return this.properties.Has(Shader.PropertyToID(propertyName)); }
		public bool HasProperty(int nameID) { return this.properties.Has(nameID); }
		public void SetFloat(string propertyName, float value) { this.properties.Set(Shader.PropertyToID(propertyName), value); }
		public void SetFloat(int nameID, float value) { this.properties.Set(nameID, value); }
		public void SetInt(string propertyName, int value) { this.properties.Set(Shader.PropertyToID(propertyName), value); }
		public void SetInt(int nameID, int value) { this.properties.Set(nameID, value); }
		public void SetColor(string propertyName, Color value) { this.properties.Set(Shader.PropertyToID(propertyName), value); }
		public void SetColor(int nameID, Color value) { this.properties.Set(nameID, value); }
		public void SetVector(string propertyName, Vector4 value) { this.properties.Set(Shader.PropertyToID(propertyName), value); }
		public void SetVector(int nameID, Vector4 value) { this.properties.Set(nameID, value); }
		public void SetMatrix(string propertyName, Matrix4x4 value) { this.properties.Set(Shader.PropertyToID(propertyName), value); }
		public void SetMatrix(int nameID, Matrix4x4 value) { this.properties.Set(nameID, value); }
		public void SetTexture(string propertyName, Texture value) { this.properties.Set(Shader.PropertyToID(propertyName), value); }
		public void SetTexture(int nameID, Texture value) { this.properties.Set(nameID, value); }
		public float GetFloat(string propertyName) { return this.properties.GetFloat(Shader.PropertyToID(propertyName)); }
		public float GetFloat(int nameID) { return this.properties.GetFloat(nameID); }
		public int GetInt(string propertyName) { return (int)this.properties.GetFloat(Shader.PropertyToID(propertyName)); }
		public int GetInt(int nameID) { return (int)this.properties.GetFloat(nameID); }
		public Color GetColor(string propertyName) { return this.GetColor(Shader.PropertyToID(propertyName)); }
		public Vector4 GetVector(string propertyName) { return this.GetVector(Shader.PropertyToID(propertyName)); }
		public Matrix4x4 GetMatrix(string propertyName) { return this.properties.Get(Shader.PropertyToID(propertyName), Matrix4x4.identity); }
		public Matrix4x4 GetMatrix(int nameID) { return this.properties.Get(nameID, Matrix4x4.identity); }
		public Texture GetTexture(string propertyName) { return this.properties.Get<Texture>(Shader.PropertyToID(propertyName), null); }
		public Texture GetTexture(int nameID) { return this.properties.Get<Texture>(nameID, null); }

		/// <summary>A color set as a color or as a vector (shaders see both alike); white if none is set.</summary>
		public Color GetColor(int nameID)
		{
			object value = this.properties.Get<object>(nameID, null);
			if (value is Vector4)
			{
				return (Vector4)value;
			}

			return value is Color ? (Color)value : Color.white;
		}

		public Vector4 GetVector(int nameID)
		{
			object value = this.properties.Get<object>(nameID, null);
			if (value is Color)
			{
				return (Color)value;
			}

			return value is Vector4 ? (Vector4)value : Vector4.zero;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { this.SetTextureOffset(Shader.PropertyToID(propertyName), offset); }
		public void SetTextureOffset(int nameID, Vector2 offset) { this.textureOffsets[nameID] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { this.SetTextureScale(Shader.PropertyToID(propertyName), scale); }
		public void SetTextureScale(int nameID, Vector2 scale) { this.textureScales[nameID] = scale; }
		public Vector2 GetTextureOffset(string propertyName) { return this.GetTextureOffset(Shader.PropertyToID(propertyName)); }
		public Vector2 GetTextureScale(string propertyName) { return this.GetTextureScale(Shader.PropertyToID(propertyName)); }

		public Vector2 GetTextureOffset(int nameID)
		{
			Vector2 offset;
			return this.textureOffsets.TryGetValue(nameID, out offset) ? offset : Vector2.zero;
		}

		public Vector2 GetTextureScale(int nameID)
		{
			Vector2 scale;
			return this.textureScales.TryGetValue(nameID, out scale) ? scale : Vector2.one;
		}

		public void EnableKeyword(string keyword)
		{
			this.keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			this.keywords.Remove(keyword);
		}

		public bool IsKeywordEnabled(string keyword)
		{
			return this.keywords.Contains(keyword);
		}

		public void CopyPropertiesFromMaterial(Material material)
		{
			this.properties = material.properties.Clone();
			this.textureOffsets = new Dictionary<int, Vector2>(material.textureOffsets);
			this.textureScales = new Dictionary<int, Vector2>(material.textureScales);
			this.keywords = new HashSet<string>(material.keywords);
			this.queue = material.queue;
		}

		/// <summary>Would make this material's pass the current one for GL drawing; nothing draws here, the pass exists.</summary>
		public bool SetPass(int pass)
		{
			return pass >= 0 && pass < this.passCount;
		}

		internal override void CopyFrom(Object original)
		{
			this.CopyPropertiesFromMaterial((Material)original);
		}
	}
}
