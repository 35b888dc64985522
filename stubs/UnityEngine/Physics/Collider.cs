// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's colliders. No physics runs here:
// a collider keeps its settings; rays meet it by its bounds (a mesh collider's mesh bounds).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public bool isTrigger { get; set; }

		public virtual Bounds bounds
		{
			get { return new Bounds(this.transform.position, Vector3.zero); }
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			float distance;
			if (!this.enabled || !this.bounds.IntersectRay(ray, out distance) || distance > maxDistance)
			{
				return false;
			}

			hitInfo = new RaycastHit(this, ray.GetPoint(distance), distance);
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		public bool convex { get; set; }

		public override Bounds bounds
		{
			get
			{
				if (IsNull(this.sharedMesh))
				{
					return base.bounds;
				}

				return MeshRenderer.TransformBounds(this.sharedMesh.bounds, this.transform.localToWorldMatrix);
			}
		}
	}

	public struct RaycastHit
	{
		internal RaycastHit(Collider collider, Vector3 point, float distance)
		{
			this.collider = collider;
			this.point = point;
			this.distance = distance;
			this.normal = Vector3.zero;
		}

		public Collider collider { get; private set; }

		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public Transform transform
		{
			get { return Object.IsNull(this.collider) ? null : this.collider.transform; }
		}
	}
}
