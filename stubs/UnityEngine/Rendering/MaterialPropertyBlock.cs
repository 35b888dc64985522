// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.MaterialPropertyBlock,
// per-renderer property values, kept and given back.
namespace UnityEngine
{
	public sealed class MaterialPropertyBlock
	{
		private readonly ShaderProperties properties = new ShaderProperties();

		public bool isEmpty
		{
			get { return this.properties.IsEmpty; }
		}

		public void Clear()
		{
			this.properties.Clear();
		}

		public void SetFloat(string name, float value) { this.properties.Set(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { this.properties.Set(nameID, value); }
		public void SetColor(string name, Color value) { this.properties.Set(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { this.properties.Set(nameID, value); }
		public void SetVector(string name, Vector4 value) { this.properties.Set(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { this.properties.Set(nameID, value); }
		public void SetMatrix(string name, Matrix4x4 value) { this.properties.Set(Shader.PropertyToID(name), value); }
		public void SetMatrix(int nameID, Matrix4x4 value) { this.properties.Set(nameID, value); }
		public void SetTexture(string name, Texture value) { this.properties.Set(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { this.properties.Set(nameID, value); }
		public float GetFloat(string name) { return this.properties.GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return this.properties.GetFloat(nameID); }
		public Color GetColor(string name) { return this.properties.Get(Shader.PropertyToID(name), Color.clear); }
		public Color GetColor(int nameID) { return this.properties.Get(nameID, Color.clear); }
		public Vector4 GetVector(string name) { return this.properties.Get(Shader.PropertyToID(name), Vector4.zero); }
		public Vector4 GetVector(int nameID) { return this.properties.Get(nameID, Vector4.zero); }
		public Matrix4x4 GetMatrix(string name) { return this.properties.Get(Shader.PropertyToID(name), Matrix4x4.identity); }
		public Matrix4x4 GetMatrix(int nameID) { return this.properties.Get(nameID, Matrix4x4.identity); }
		public Texture GetTexture(string name) { return this.properties.Get<Texture>(Shader.PropertyToID(name), null); }
		public Texture GetTexture(int nameID) { return this.properties.Get<Texture>(nameID, null); }

		internal void CopyTo(MaterialPropertyBlock other)
		{
			other.properties.CopyFrom(this.properties);
		}
	}
}
