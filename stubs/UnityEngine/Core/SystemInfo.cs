// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.SystemInfo,
// QualitySettings and GeometryUtility. The machine is this process's; the graphics device is none ("Null").
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Stands in for the engine's device queries with this process's machine facts and fixed
	/// graphics answers, and keeps the quality level as a bare index into six names.
	/// </summary>
	public static class SystemInfo
	{
		public static string graphicsDeviceVersion
		{
			get { return "Null"; }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static int graphicsShaderLevel
		{
			get { return 50; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.VersionString; }
		}

		/// <summary>
		/// Unlike Unity, which gives an identifier derived from the device's hardware, this is just
		/// the machine name, so two machines with the same name share it.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get { return Environment.MachineName; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static int maxTextureSize
		{
			get { return 16384; }
		}

		public static bool supportsRenderTextures
		{
			get { return true; }
		}

		/// <summary>Render textures here are arrays in memory: every format is kept alike.</summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
		{
			return true;
		}

		public static bool SupportsTextureFormat(TextureFormat format)
		{
			return true;
		}
	}

	public static class QualitySettings
	{
		private static readonly string[] levelNames = new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		private static int level = 5;

		public static string[] names
		{
			get { return (string[])levelNames.Clone(); }
		}

		public static int vSyncCount { get; set; } = 1;

		public static int antiAliasing { get; set; }

		public static int pixelLightCount { get; set; } = 4;

		public static float shadowDistance { get; set; } = 150f;

		public static int masterTextureLimit { get; set; }

		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		/// <summary>
		/// Only the index is kept, clamped to the names; applyExpensiveChanges is ignored, and,
		/// unlike Unity, the level changes none of the other settings such as pixelLightCount or
		/// antiAliasing.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = Mathf.Clamp(index, 0, levelNames.Length - 1);
		}
	}

	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2,
	}

	public static class GeometryUtility
	{
		/// <summary>The six planes of the camera's view (left, right, bottom, top, near, far), facing inwards.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
		}

		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Vector4 row0 = worldToProjectionMatrix.GetRow(0);
			Vector4 row1 = worldToProjectionMatrix.GetRow(1);
			Vector4 row2 = worldToProjectionMatrix.GetRow(2);
			Vector4 row3 = worldToProjectionMatrix.GetRow(3);
			List<Plane> planes = new List<Plane>();
			foreach (Vector4 coefficients in new Vector4[] { row3 + row0, row3 - row0, row3 + row1, row3 - row1, row3 + row2, row3 - row2 })
			{
				Vector3 normal = new Vector3(coefficients.x, coefficients.y, coefficients.z);
				float length = normal.magnitude;
				planes.Add(new Plane(normal / length, coefficients.w / length));
			}

			return planes.ToArray();
		}

		/// <summary>Whether the box is inside or crosses all the planes.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane plane in planes)
			{
				Vector3 normal = plane.normal;
				Vector3 extents = bounds.extents;
				float radius = extents.x * Mathf.Abs(normal.x) + extents.y * Mathf.Abs(normal.y) + extents.z * Mathf.Abs(normal.z);
				if (plane.GetDistanceToPoint(bounds.center) < -radius)
				{
					return false;
				}
			}

			return true;
		}
	}
}
