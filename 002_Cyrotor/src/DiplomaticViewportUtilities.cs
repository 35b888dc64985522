using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the diplomatic viewport does to the materials and meshes of its background and of its
/// diplomats: their faction color, their fade status, the shifting form of the diplomats that
/// change with the seasons (the shader blends from the form at date0 to the form at date1), their
/// render order, and copies of their meshes whose triangles are sorted back to front from the
/// camera (the diplomats are drawn with transparency).
/// </summary>
public static class DiplomaticViewportUtilities
{
	/// <summary>
	/// How long (in seconds) a diplomat takes to change its form when the season changes.
	/// </summary>
	public const float SeasonChangeShiftingDelay = 2f;

	public static readonly int FactionColorMaterialPropertyId = Shader.PropertyToID("_FactionColor");

	public static readonly int StatusMaterialPropertyId = Shader.PropertyToID("_Status");

	public static readonly int ShiftingFormMaterialPropertyId = Shader.PropertyToID("_ShiftingForm");

	public static void SetFactionColorMaterialProperty(Material material, Color factionColor)
	{
		if (material != null && material.HasProperty(DiplomaticViewportUtilities.FactionColorMaterialPropertyId))
		{
			material.SetColor(DiplomaticViewportUtilities.FactionColorMaterialPropertyId, factionColor);
		}
	}

	public static void SetFactionColorMaterialProperty(Renderer[] renderers, Color factionColor)
	{
		DiplomaticViewportUtilities.ForEachMaterial(renderers, (Material material) => DiplomaticViewportUtilities.SetFactionColorMaterialProperty(material, factionColor));
	}

	public static void SetStatusMaterialProperty(Renderer[] renderers, Vector4 status)
	{
		DiplomaticViewportUtilities.ForEachMaterial(renderers, delegate(Material material)
		{
			if (material.HasProperty(DiplomaticViewportUtilities.StatusMaterialPropertyId))
			{
				material.SetVector(DiplomaticViewportUtilities.StatusMaterialPropertyId, status);
			}
		});
	}

	/// <summary>
	/// The shifting form: (form at date1, date1, form at date0, date0).
	/// </summary>
	public static void SetShiftingFormMaterialProperty(GameObject gameObject, Vector4 shiftingForm)
	{
		if (gameObject == null)
		{
			return;
		}
		DiplomaticViewportUtilities.ForEachMaterial(gameObject.GetComponentsInChildren<Renderer>(true), delegate(Material material)
		{
			if (material.HasProperty(DiplomaticViewportUtilities.ShiftingFormMaterialPropertyId))
			{
				material.SetVector(DiplomaticViewportUtilities.ShiftingFormMaterialPropertyId, shiftingForm);
			}
		});
	}

	/// <summary>
	/// Moves the materials of the renderers later in the render queue by the offset.
	/// </summary>
	public static void OffsetMaterialOrder(Renderer[] renderers, int offset)
	{
		DiplomaticViewportUtilities.ForEachMaterial(renderers, delegate(Material material)
		{
			material.renderQueue += offset;
		});
	}

	/// <summary>
	/// Gives each mesh of the object a copy whose triangles are sorted from the farthest to the
	/// nearest to the camera; returns the copies (to release with ReleaseSortedMesh).
	/// </summary>
	public static Mesh[] SortMeshes(Vector3 cameraPosition, GameObject gameObject)
	{
		List<Mesh> sortedMeshes = new List<Mesh>();
		if (gameObject == null)
		{
			return sortedMeshes.ToArray();
		}
		MeshFilter[] meshFilters = gameObject.GetComponentsInChildren<MeshFilter>(true);
		for (int index = 0; index < meshFilters.Length; index++)
		{
			Mesh sortedMesh = DiplomaticViewportUtilities.SortMesh(meshFilters[index].sharedMesh, meshFilters[index].transform.localToWorldMatrix, cameraPosition);
			if (sortedMesh != null)
			{
				meshFilters[index].sharedMesh = sortedMesh;
				sortedMeshes.Add(sortedMesh);
			}
		}
		SkinnedMeshRenderer[] skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		for (int index = 0; index < skinnedMeshRenderers.Length; index++)
		{
			Mesh sortedMesh = DiplomaticViewportUtilities.SortMesh(skinnedMeshRenderers[index].sharedMesh, skinnedMeshRenderers[index].transform.localToWorldMatrix, cameraPosition);
			if (sortedMesh != null)
			{
				skinnedMeshRenderers[index].sharedMesh = sortedMesh;
				sortedMeshes.Add(sortedMesh);
			}
		}
		return sortedMeshes.ToArray();
	}

	/// <summary>
	/// Destroys the sorted copies and forgets them.
	/// </summary>
	public static void ReleaseSortedMesh(ref Mesh[] sortedMeshes)
	{
		if (sortedMeshes != null)
		{
			for (int index = 0; index < sortedMeshes.Length; index++)
			{
				if (sortedMeshes[index] != null)
				{
					Object.Destroy(sortedMeshes[index]);
				}
			}
		}
		sortedMeshes = null;
	}

	private static Mesh SortMesh(Mesh mesh, Matrix4x4 localToWorld, Vector3 cameraPosition)
	{
		if (mesh == null)
		{
			return null;
		}
		Mesh sortedMesh = Object.Instantiate<Mesh>(mesh);
		Vector3[] vertices = mesh.vertices;
		for (int subMesh = 0; subMesh < mesh.subMeshCount; subMesh++)
		{
			int[] triangles = mesh.GetTriangles(subMesh);
			int count = triangles.Length / 3;
			int[] order = new int[count];
			float[] distances = new float[count];
			for (int triangle = 0; triangle < count; triangle++)
			{
				Vector3 center = (vertices[triangles[3 * triangle]] + vertices[triangles[3 * triangle + 1]] + vertices[triangles[3 * triangle + 2]]) / 3f;
				order[triangle] = triangle;
				distances[triangle] = (localToWorld.MultiplyPoint3x4(center) - cameraPosition).sqrMagnitude;
			}
			System.Array.Sort(order, (int left, int right) => distances[right].CompareTo(distances[left]));
			int[] sortedTriangles = new int[count * 3];
			for (int triangle = 0; triangle < count; triangle++)
			{
				sortedTriangles[3 * triangle] = triangles[3 * order[triangle]];
				sortedTriangles[3 * triangle + 1] = triangles[3 * order[triangle] + 1];
				sortedTriangles[3 * triangle + 2] = triangles[3 * order[triangle] + 2];
			}
			sortedMesh.SetTriangles(sortedTriangles, subMesh);
		}
		return sortedMesh;
	}

	private static void ForEachMaterial(Renderer[] renderers, System.Action<Material> action)
	{
		if (renderers == null)
		{
			return;
		}
		for (int index = 0; index < renderers.Length; index++)
		{
			if (renderers[index] == null)
			{
				continue;
			}
			Material[] materials = renderers[index].materials;
			for (int materialIndex = 0; materialIndex < materials.Length; materialIndex++)
			{
				if (materials[materialIndex] != null)
				{
					action(materials[materialIndex]);
				}
			}
		}
	}
}
