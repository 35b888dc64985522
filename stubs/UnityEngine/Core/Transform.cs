// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Transform: the
// position, rotation and scale of a game object, local to its parent, and its place in the hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each transform's local position, rotation and scale, a parent link and an ordered
	/// child list. Every world value is derived on each read by walking up the parents and
	/// multiplying their local matrices, and world setters convert back through the parent.
	/// SetParent refuses cycles and moves the object between child lists through AttachTo. If
	/// worldPositionStays is set, it then rewrites the local values so the world position, rotation
	/// and scale stay put.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		private readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		private Vector3 localPositionValue = Vector3.zero;
		private Quaternion localRotationValue = Quaternion.identity;
		private Vector3 localScaleValue = Vector3.one;

		protected Transform()
		{
		}

		internal List<Transform> Children
		{
			get { return this.children; }
		}

		public bool hasChanged { get; set; }

		public Vector3 localPosition
		{
			get { return this.localPositionValue; }
			set { this.localPositionValue = value; this.hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return this.localRotationValue; }
			set { this.localRotationValue = value; this.hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return this.localScaleValue; }
			set { this.localScaleValue = value; this.hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return this.localRotationValue.eulerAngles; }
			set { this.localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get
			{
				return (object)this.parentTransform == null ? this.localPositionValue : this.parentTransform.localToWorldMatrix.MultiplyPoint3x4(this.localPositionValue);
			}

			set
			{
				this.localPosition = (object)this.parentTransform == null ? value : this.parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value);
			}
		}

		public Quaternion rotation
		{
			get
			{
				return (object)this.parentTransform == null ? this.localRotationValue : this.parentTransform.rotation * this.localRotationValue;
			}

			set
			{
				this.localRotation = (object)this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value;
			}
		}

		public Vector3 eulerAngles
		{
			get { return this.rotation.eulerAngles; }
			set { this.rotation = Quaternion.Euler(value); }
		}

		/// <summary>The world scale, as the product of the local scales (exact unless a parent is both rotated and unevenly scaled).</summary>
		public Vector3 lossyScale
		{
			get
			{
				return (object)this.parentTransform == null ? this.localScaleValue : Vector3.Scale(this.parentTransform.lossyScale, this.localScaleValue);
			}
		}

		public Vector3 right
		{
			get { return this.rotation * Vector3.right; }
			set { this.rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return this.rotation * Vector3.up; }
			set { this.rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 forward
		{
			get { return this.rotation * Vector3.forward; }
			set { this.rotation = Quaternion.LookRotation(value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(this.localPositionValue, this.localRotationValue, this.localScaleValue);
				return (object)this.parentTransform == null ? local : this.parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return this.localToWorldMatrix.inverse; }
		}

		public Transform parent
		{
			get { return this.parentTransform; }
			set { this.SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform current = this;
				while ((object)current.parentTransform != null)
				{
					current = current.parentTransform;
				}

				return current;
			}
		}

		public int childCount
		{
			get { return this.children.Count; }
		}

		public void SetParent(Transform parent)
		{
			this.SetParent(parent, true);
		}

		/// <summary>Moves the transform under the parent (none: to the root); keeps its world place if worldPositionStays.</summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, this.parentTransform))
			{
				return;
			}

			for (Transform ancestor = parent; (object)ancestor != null; ancestor = ancestor.parentTransform)
			{
				if (ReferenceEquals(ancestor, this))
				{
					Debug.LogError("Can't make a transform the child of itself or of one of its children.", this);
					return;
				}
			}

			Vector3 worldPosition = this.position;
			Quaternion worldRotation = this.rotation;
			Vector3 worldScale = this.lossyScale;
			Engine.ChangeActivation(this.gameObject, () => this.AttachTo(parent));
			if (worldPositionStays)
			{
				this.position = worldPosition;
				this.rotation = worldRotation;
				Vector3 parentScale = (object)parent == null ? Vector3.one : parent.lossyScale;
				this.localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}

			this.hasChanged = true;
		}

		internal void AttachTo(Transform parent)
		{
			if ((object)this.parentTransform != null)
			{
				this.parentTransform.children.Remove(this);
			}

			this.parentTransform = parent;
			if ((object)parent != null)
			{
				parent.children.Add(this);
			}
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Transform GetChild(int index)
		{
			return this.children[index];
		}

		/// <summary>The child of that name, or the descendant at that path ("a/b/c"); null if none.</summary>
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}

				Transform next = null;
				if (part == "..")
				{
					next = current.parentTransform;
				}
				else
				{
					foreach (Transform child in current.children)
					{
						if (child.name == part)
						{
							next = child;
							break;
						}
					}
				}

				if ((object)next == null)
				{
					return null;
				}

				current = next;
			}

			return current;
		}

		[Obsolete("FindChild has been deprecated. Use Find instead.")]
		public Transform FindChild(string name)
		{
			return this.Find(name);
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform current = this; (object)current != null; current = current.parentTransform)
			{
				if (ReferenceEquals(current, parent))
				{
					return true;
				}
			}

			return false;
		}

		public void DetachChildren()
		{
			foreach (Transform child in this.children.ToArray())
			{
				child.SetParent(null, true);
			}
		}

		/// <summary>
		/// Gives 0 for every root transform, and SetSiblingIndex below leaves roots unchanged. This
		/// is unlike Unity, where root objects are ordered within their scene and have their own
		/// sibling indices.
		/// </summary>
		public int GetSiblingIndex()
		{
			return (object)this.parentTransform == null ? 0 : this.parentTransform.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if ((object)this.parentTransform == null)
			{
				return;
			}

			List<Transform> siblings = this.parentTransform.children;
			siblings.Remove(this);
			siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
		}

		public void SetAsFirstSibling()
		{
			this.SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			this.SetSiblingIndex(int.MaxValue);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return this.localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return this.TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return this.worldToLocalMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return this.InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return this.rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(this.rotation) * direction;
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			return this.localToWorldMatrix.MultiplyVector(vector);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			return this.worldToLocalMatrix.MultiplyVector(vector);
		}

		public void Translate(Vector3 translation)
		{
			this.Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
			{
				this.position += translation;
			}
			else
			{
				this.position += this.TransformDirection(translation);
			}
		}

		public void Translate(float x, float y, float z)
		{
			this.Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			this.Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Translate(Vector3 translation, Transform relativeTo)
		{
			this.position += (object)relativeTo == null ? translation : relativeTo.TransformDirection(translation);
		}

		public void Rotate(Vector3 eulers)
		{
			this.Rotate(eulers, Space.Self);
		}

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion rotation = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
			if (relativeTo == Space.Self)
			{
				this.localRotation = this.localRotation * rotation;
			}
			else
			{
				this.rotation = this.rotation * (Quaternion.Inverse(this.rotation) * rotation * this.rotation);
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			this.Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			this.Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			this.Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
			{
				this.localRotation = this.localRotation * Quaternion.AngleAxis(angle, axis);
			}
			else
			{
				this.rotation = Quaternion.AngleAxis(angle, axis) * this.rotation;
			}
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion rotation = Quaternion.AngleAxis(angle, axis);
			this.position = point + rotation * (this.position - point);
			this.rotation = rotation * this.rotation;
		}

		public void LookAt(Transform target)
		{
			this.LookAt(target.position, Vector3.up);
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			this.LookAt(target.position, worldUp);
		}

		public void LookAt(Vector3 worldPosition)
		{
			this.LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - this.position;
			if (direction.sqrMagnitude > Vector3.kEpsilon * Vector3.kEpsilon)
			{
				this.rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return this.children.ToArray().GetEnumerator();
		}

		internal void CopyLocalValues(Transform original)
		{
			this.localPositionValue = original.localPositionValue;
			this.localRotationValue = original.localRotationValue;
			this.localScaleValue = original.localScaleValue;
		}

		private static float Divide(float value, float divisor)
		{
			return divisor == 0f ? value : value / divisor;
		}
	}
}
