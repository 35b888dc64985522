// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Camera: it keeps its
// settings and computes its projections (world, viewport and screen points, rays) as the engine does; it renders
// nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private float aspectValue = -1f;
		private Matrix4x4? customProjection;
		private Matrix4x4? customWorldToCamera;

		public static Camera main
		{
			get
			{
				foreach (Camera camera in allCameras)
				{
					if (camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}

				return null;
			}
		}

		public static Camera current { get; internal set; }

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> result = new List<Camera>();
				foreach (Object candidate in FindObjectsOfType(typeof(Camera)))
				{
					Camera camera = (Camera)candidate;
					if (camera.enabled)
					{
						result.Add(camera);
					}
				}

				return result.ToArray();
			}
		}

		public static int allCamerasCount
		{
			get { return allCameras.Length; }
		}

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public RenderTexture targetTexture { get; set; }

		public DepthTextureMode depthTextureMode { get; set; }

		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

		public bool allowHDR { get; set; }

		public bool useOcclusionCulling { get; set; } = true;

		public float aspect
		{
			get
			{
				if (this.aspectValue > 0f)
				{
					return this.aspectValue;
				}

				Rect pixels = this.pixelRect;
				return pixels.height > 0f ? pixels.width / pixels.height : 1f;
			}

			set
			{
				this.aspectValue = value;
			}
		}

		public Rect pixelRect
		{
			get
			{
				float width = IsNull(this.targetTexture) ? Screen.width : this.targetTexture.width;
				float height = IsNull(this.targetTexture) ? Screen.height : this.targetTexture.height;
				Rect normalized = this.rect;
				return new Rect(normalized.x * width, normalized.y * height, normalized.width * width, normalized.height * height);
			}

			set
			{
				float width = IsNull(this.targetTexture) ? Screen.width : this.targetTexture.width;
				float height = IsNull(this.targetTexture) ? Screen.height : this.targetTexture.height;
				this.rect = new Rect(value.x / width, value.y / height, value.width / width, value.height / height);
			}
		}

		public int pixelWidth
		{
			get { return (int)this.pixelRect.width; }
		}

		public int pixelHeight
		{
			get { return (int)this.pixelRect.height; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (this.customProjection.HasValue)
				{
					return this.customProjection.Value;
				}

				if (this.orthographic)
				{
					float halfHeight = this.orthographicSize;
					float halfWidth = halfHeight * this.aspect;
					return Matrix4x4.Ortho(-halfWidth, halfWidth, -halfHeight, halfHeight, this.nearClipPlane, this.farClipPlane);
				}

				return Matrix4x4.Perspective(this.fieldOfView, this.aspect, this.nearClipPlane, this.farClipPlane);
			}

			set
			{
				this.customProjection = value;
			}
		}

		/// <summary>World to camera space: the camera looks down its negative z axis there, as in the engine.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				if (this.customWorldToCamera.HasValue)
				{
					return this.customWorldToCamera.Value;
				}

				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(this.transform.position, this.transform.rotation, Vector3.one).inverse;
			}

			set
			{
				this.customWorldToCamera = value;
			}
		}

		public Matrix4x4 cameraToWorldMatrix
		{
			get { return this.worldToCameraMatrix.inverse; }
		}

		public void ResetAspect()
		{
			this.aspectValue = -1f;
		}

		public void ResetProjectionMatrix()
		{
			this.customProjection = null;
		}

		public void ResetWorldToCameraMatrix()
		{
			this.customWorldToCamera = null;
		}

		/// <summary>Viewport point (0..1 over the camera's rect), z the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 cameraSpace = this.worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = this.projectionMatrix * new Vector4(cameraSpace.x, cameraSpace.y, cameraSpace.z, 1f);
			float w = clip.w == 0f ? 1f : clip.w;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cameraSpace.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return this.ViewportToScreenPoint(this.WorldToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect pixels = this.pixelRect;
			return new Vector3(pixels.x + position.x * pixels.width, pixels.y + position.y * pixels.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect pixels = this.pixelRect;
			return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
		}

		/// <summary>The world point at the viewport point, z units in front of the camera.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 inverse = (this.projectionMatrix * this.worldToCameraMatrix).inverse;
			Vector3 near = inverse.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, -1f));
			Vector3 far = inverse.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 1f));
			Vector3 origin = this.transform.position;
			Vector3 direction = (far - near).normalized;
			if (this.orthographic)
			{
				return near + this.transform.forward * (position.z - this.nearClipPlane);
			}

			float along = Vector3.Dot(direction, this.transform.forward);
			return origin + direction * (along == 0f ? position.z : position.z / along);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return this.ViewportToWorldPoint(this.ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Matrix4x4 inverse = (this.projectionMatrix * this.worldToCameraMatrix).inverse;
			Vector3 near = inverse.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, -1f));
			Vector3 far = inverse.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 1f));
			return new Ray(near, far - near);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return this.ViewportPointToRay(this.ScreenToViewportPoint(position));
		}

		/// <summary>Would render the camera's view into its target: nothing is drawn here.</summary>
		public void Render()
		{
		}

		/// <summary>
		/// Draws nothing and ignores both arguments, unlike Unity, where this renders the camera
		/// once with the given shader in place of the shaders of the objects it sees.
		/// </summary>
		public void RenderWithShader(Shader shader, string replacementTag)
		{
		}

		/// <summary>
		/// Keeps neither argument, so no later call is affected, unlike Unity, where the camera
		/// goes on rendering with this replacement shader until ResetReplacementShader is called.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag)
		{
		}

		public void ResetReplacementShader()
		{
		}

		/// <summary>
		/// Copies only the settings assigned below, plus the transform's position and rotation.
		/// depthTextureMode, renderingPath, allowHDR and useOcclusionCulling keep this camera's own
		/// values, unlike Unity, whose CopyFrom copies all of the other camera's variables.
		/// </summary>
		public void CopyFrom(Camera other)
		{
			this.fieldOfView = other.fieldOfView;
			this.nearClipPlane = other.nearClipPlane;
			this.farClipPlane = other.farClipPlane;
			this.orthographic = other.orthographic;
			this.orthographicSize = other.orthographicSize;
			this.depth = other.depth;
			this.cullingMask = other.cullingMask;
			this.clearFlags = other.clearFlags;
			this.backgroundColor = other.backgroundColor;
			this.rect = other.rect;
			this.targetTexture = other.targetTexture;
			this.aspectValue = other.aspectValue;
			this.customProjection = other.customProjection;
			this.customWorldToCamera = other.customWorldToCamera;
			this.transform.position = other.transform.position;
			this.transform.rotation = other.transform.rotation;
		}
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	[System.Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2,
		MotionVectors = 4,
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2,
		DeferredShading = 3,
	}
}
