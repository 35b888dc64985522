using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View.Mapping.AddIns;
using UnityEngine;

/// <summary>
/// What the world view gets when it is given no technique (a technique is a prefab, the engine's
/// asset: none is here), as a panel gets its placeholder (GuiPlaceholder): the plainest placeholder
/// of its default technique, a blank object kept out of the scene as a prefab is, holding a
/// DefaultWorldViewTechnique under the default name and, each on an object of its own, the
/// ancillaries whose services the code asks of a technique, in the order they wait for each
/// other's, and the blank layers that the code asks of it by name; each component gets the
/// placeholders of its serialized fields as a panel's do. The world view holds it while it has a
/// game and loads it as it loads a prefab. Nothing is drawn: its one patch renderer, the terrain's
/// (HxTerrainPatchRenderer), on which the world's areas and decals put their primitives, builds its
/// content with the blank materials that stand for those it loads by path (engine assets that are
/// not here), and a position's height is the elevation map's.
/// The prefabs that the world's cursors load by their paths get theirs as a panel's do.
/// The prefabs that the technique's mappings name get their placeholders here too: a blank object
/// holding the component that the last name of the prefab's path gives (a world entity such as
/// WorldArmy, a world unit, a cursor target) and those that its code asks of its object, filled
/// the same way, and a world entity's the cursor target of its kind (EncounterWorldCursorTarget for
/// WorldEncounter), through which the cursors pick it; or nothing, for a name that is no component.
/// </summary>
public class WorldViewPlaceholder
{
	/// <summary>
	/// The ancillaries of the placeholder technique, each after those whose services it waits for:
	/// the layers, the visibility that the world renderer draws with, the positions in the world, the
	/// mappings, the culling, the paths, and last the world entities, which use them all once they
	/// load.
	/// </summary>
	private static readonly Type[] AncillaryTypes = new Type[]
	{
		typeof(LayerManager),
		typeof(VisibilityRenderer),
		typeof(DefaultGlobalPositionning),
		typeof(DefaultWorldEntityMapping),
		typeof(DefaultWorldEntityCulling),
		typeof(DefaultPathRenderer),
		typeof(DefaultWorldEntityFactory)
	};

	/// <summary>
	/// The layers that the code asks of a technique by their names (the visibility's 2D views).
	/// </summary>
	private static readonly string[] LayerNames = new string[]
	{
		"View2D",
		"View2DEmpire"
	};

	private static readonly Dictionary<string, GameObject> PrefabsByPath = new Dictionary<string, GameObject>();

	/// <summary>
	/// Holds the placeholders out of the scene: it is inactive, so that they neither wake nor act,
	/// while their copies do.
	/// </summary>
	private static GameObject prefabs;

	/// <summary>
	/// Gives the world view, if it holds no technique, the placeholder of its default one; the
	/// mappings' prefabs get theirs from now on.
	/// </summary>
	public static void GiveTechnique(WorldView worldView)
	{
		if (worldView.WorldViewTechniques.Length > 0)
		{
			return;
		}

		GameObjectAddIn.Placeholder = WorldViewPlaceholder.GetPrefab;
		GameObject technique = new GameObject(worldView.DefaultWorldViewTechniqueName);
		technique.transform.SetParent(WorldViewPlaceholder.GetPrefabHolder().transform, false);
		GuiPlaceholder placeholder = WorldViewPlaceholder.CreateGuiPlaceholder();
		foreach (Type type in typeof(WorldViewPlaceholder).Assembly.GetTypes())
		{
			if (!type.IsAbstract && typeof(Cyrotor.Unity.View.Cursor).IsAssignableFrom(type))
			{
				// The world's cursors load their prefabs by their paths, as the world's objects do.
				placeholder.CreatePrefabs(type);
			}
		}

		foreach (Type type in WorldViewPlaceholder.AncillaryTypes)
		{
			GameObject ancillary = new GameObject(type.Name);
			ancillary.transform.SetParent(technique.transform, false);
			placeholder.Fill(ancillary.AddComponent(type));
		}

		foreach (string layerName in WorldViewPlaceholder.LayerNames)
		{
			GameObject layer = new GameObject(layerName);
			layer.transform.SetParent(technique.transform, false);
			layer.AddComponent<Layer>().LayerName = layerName;
		}

		DefaultWorldViewTechnique defaultWorldViewTechnique = technique.AddComponent<DefaultWorldViewTechnique>();
		defaultWorldViewTechnique.TechniqueName = worldView.DefaultWorldViewTechniqueName;
		placeholder.Fill(defaultWorldViewTechnique);
		defaultWorldViewTechnique.PatchRendererTypeNames = new string[] { typeof(HxTerrainPatchRenderer).FullName };
		GuiPlaceholder.CreateAssets(typeof(HxTerrainPatchRenderer));
		worldView.WorldViewTechniques = new GameObject[] { technique };
	}

	/// <summary>
	/// Takes back from the world view the placeholder technique given (with its game): without a
	/// game it holds none again.
	/// </summary>
	public static void TakeTechnique(WorldView worldView)
	{
		if (worldView.WorldViewTechniques.Length == 1 && worldView.WorldViewTechniques[0] != null && worldView.WorldViewTechniques[0].transform.parent == WorldViewPlaceholder.GetPrefabHolder().transform)
		{
			UnityEngine.Object.Destroy(worldView.WorldViewTechniques[0]);
			worldView.WorldViewTechniques = new GameObject[0];
		}
	}

	/// <summary>
	/// The placeholder of the prefab at that resource path (made once).
	/// </summary>
	public static GameObject GetPrefab(string path)
	{
		GameObject prefab;
		if (WorldViewPlaceholder.PrefabsByPath.TryGetValue(path, out prefab) && prefab != null)
		{
			return prefab;
		}

		string name = path.Substring(path.LastIndexOf('/') + 1);
		prefab = new GameObject(name);
		prefab.transform.SetParent(WorldViewPlaceholder.GetPrefabHolder().transform, false);
		Type type = typeof(WorldViewPlaceholder).Assembly.GetType(name, false);
		if (type != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
		{
			WorldViewPlaceholder.CreateGuiPlaceholder().Fill(prefab.AddComponent(type));
			Type cursorTargetType = WorldViewPlaceholder.GetCursorTargetType(type);
			if (cursorTargetType != null && prefab.GetComponent(cursorTargetType) == null)
			{
				WorldViewPlaceholder.CreateGuiPlaceholder().Fill(prefab.AddComponent(cursorTargetType));
			}
		}

		WorldViewPlaceholder.PrefabsByPath[path] = prefab;
		return prefab;
	}

	/// <summary>
	/// The cursor target through which the cursors pick a world entity of that type: the kind of
	/// EntityWorldCursorTarget whose entity is of that type (null if none is, or for any other type).
	/// </summary>
	private static Type GetCursorTargetType(Type type)
	{
		if (!typeof(WorldEntity).IsAssignableFrom(type))
		{
			return null;
		}

		Type entityCursorTargetType = typeof(EntityWorldCursorTarget<>).MakeGenericType(type);
		foreach (Type candidate in typeof(WorldViewPlaceholder).Assembly.GetTypes())
		{
			if (!candidate.IsAbstract && entityCursorTargetType.IsAssignableFrom(candidate))
			{
				return candidate;
			}
		}

		return null;
	}

	/// <summary>
	/// Fills the world's objects as the panels' are; they hold no panel of the GUI service's.
	/// </summary>
	private static GuiPlaceholder CreateGuiPlaceholder()
	{
		return new GuiPlaceholder((Type type) => null, delegate(Cyrotor.Unity.Gui.GuiPanel guiPanel)
		{
		}, true);
	}

	private static GameObject GetPrefabHolder()
	{
		if (WorldViewPlaceholder.prefabs == null)
		{
			WorldViewPlaceholder.prefabs = new GameObject("WorldViewPlaceholders");
			WorldViewPlaceholder.prefabs.SetActive(false);
		}

		return WorldViewPlaceholder.prefabs;
	}
}
