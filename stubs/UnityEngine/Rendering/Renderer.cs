// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Renderer, the base of
// the components that draw: it keeps its materials and settings (nothing is drawn, so nothing is ever visible).
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] materialArray = new Material[0];
		private bool materialsInstanced;
		private MaterialPropertyBlock propertyBlock;
		private bool isEnabled = true;

		public bool enabled
		{
			get { return this.isEnabled; }
			set { this.isEnabled = value; }
		}

		/// <summary>Whether a camera sees the renderer: none renders here.</summary>
		public bool isVisible
		{
			get { return false; }
		}

		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		public bool receiveShadows { get; set; } = true;

		public int sortingOrder { get; set; }

		public string sortingLayerName { get; set; } = "Default";

		public int sortingLayerID { get; set; }

		public int lightmapIndex { get; set; } = -1;

		public bool useLightProbes { get; set; }

		public virtual Bounds bounds
		{
			get { return new Bounds(this.transform.position, Vector3.zero); }
		}

		public Material sharedMaterial
		{
			get
			{
				return this.materialArray.Length > 0 ? this.materialArray[0] : null;
			}

			set
			{
				if (this.materialArray.Length == 0)
				{
					this.materialArray = new Material[1];
				}

				this.materialArray[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])this.materialArray.Clone(); }
			set { this.materialArray = value == null ? new Material[0] : (Material[])value.Clone(); this.materialsInstanced = false; }
		}

		/// <summary>The renderer's own copy of its first material (made on first use, as the engine does).</summary>
		public Material material
		{
			get
			{
				this.InstanceMaterials();
				return this.sharedMaterial;
			}

			set
			{
				this.sharedMaterial = value;
			}
		}

		public Material[] materials
		{
			get
			{
				this.InstanceMaterials();
				return this.sharedMaterials;
			}

			set
			{
				this.sharedMaterials = value;
				this.materialsInstanced = true;
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null)
			{
				this.propertyBlock = null;
				return;
			}

			this.propertyBlock = new MaterialPropertyBlock();
			properties.CopyTo(this.propertyBlock);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			if (this.propertyBlock != null)
			{
				this.propertyBlock.CopyTo(dest);
			}
		}

		private void InstanceMaterials()
		{
			if (this.materialsInstanced)
			{
				return;
			}

			for (int index = 0; index < this.materialArray.Length; index++)
			{
				Material shared = this.materialArray[index];
				if (!IsNull(shared))
				{
					Material instance = new Material(shared);
					instance.name = shared.name + " (Instance)";
					this.materialArray[index] = instance;
				}
			}

			this.materialsInstanced = true;
		}
	}

	public class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				MeshFilter filter = this.GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
				{
					return base.bounds;
				}

				return TransformBounds(filter.sharedMesh.bounds, this.transform.localToWorldMatrix);
			}
		}

		internal static Bounds TransformBounds(Bounds local, Matrix4x4 matrix)
		{
			Vector3 min = local.min;
			Vector3 max = local.max;
			Bounds result = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
			for (int corner = 1; corner < 8; corner++)
			{
				Vector3 point = new Vector3((corner & 1) == 0 ? min.x : max.x, (corner & 2) == 0 ? min.y : max.y, (corner & 4) == 0 ? min.z : max.z);
				result.Encapsulate(matrix.MultiplyPoint3x4(point));
			}

			return result;
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		public Transform[] bones { get; set; } = new Transform[0];

		public Transform rootBone { get; set; }

		public bool updateWhenOffscreen { get; set; }

		public Bounds localBounds { get; set; }

		public override Bounds bounds
		{
			// localBounds are carried by the renderer's own transform and rootBone is ignored,
			// whereas the engine takes localBounds relative to rootBone when one is set.
			get { return MeshRenderer.TransformBounds(this.localBounds, this.transform.localToWorldMatrix); }
		}

		/// <summary>The mesh as posed now: no animation deforms it here, so a copy of the shared mesh.</summary>
		public void BakeMesh(Mesh mesh)
		{
			mesh.Clear();
			if (IsNull(this.sharedMesh))
			{
				return;
			}

			mesh.vertices = this.sharedMesh.vertices;
			mesh.normals = this.sharedMesh.normals;
			mesh.tangents = this.sharedMesh.tangents;
			mesh.uv = this.sharedMesh.uv;
			mesh.colors = this.sharedMesh.colors;
			mesh.subMeshCount = this.sharedMesh.subMeshCount;
			for (int index = 0; index < this.sharedMesh.subMeshCount; index++)
			{
				mesh.SetIndices(this.sharedMesh.GetIndices(index), this.sharedMesh.GetTopology(index), index);
			}
		}
	}

	public sealed class MeshFilter : Component
	{
		private Mesh meshValue;
		private bool meshInstanced;

		public Mesh sharedMesh
		{
			get { return this.meshValue; }
			set { this.meshValue = value; this.meshInstanced = false; }
		}

		/// <summary>The filter's own copy of its mesh (made on first use, as the engine does).</summary>
		public Mesh mesh
		{
			get
			{
				if (!this.meshInstanced)
				{
					this.meshValue = IsNull(this.meshValue) ? new Mesh() : (Mesh)Instantiate(this.meshValue);
					this.meshInstanced = true;
				}

				return this.meshValue;
			}

			set
			{
				this.meshValue = value;
				this.meshInstanced = true;
			}
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3,
	}
}
