/*
 * Turns game entities or mapping names into GameObjects by looking up an XML mapping and running
 * its nodes through one reused SimulationObjectTraversal, then returning the object that traversal
 * built. Load attaches to GameObjectAddIn's static hooks. The pre hook can swap an asset path for
 * a content-restriction substitute or a remapping retarget, and it records which remapping
 * matched; the post hook records the path and name of each object produced. After a traversal,
 * InstantiateOrGetObject uses the recorded remapping to replace textures on skinned-mesh materials
 * with files found in runtime modules. GetPrefab runs the same path under the static GetPrefab
 * policy and restores Default afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using Cyrotor.Unity.View.Mapping;
using Cyrotor.Unity.View.Mapping.AddIns;
using Cyrotor.Unity.View.Mapping.Xml;
using Cyrotor.Xml;
using UnityEngine;
using WorldGenerator;

public class DefaultWorldEntityMapping : WorldViewTechniqueAncillary, IService, IWorldEntityMappingService
{
	private IDatabase<XmlMapping> xmlMappingDatabase;

	/// <summary>
	/// One traversal is shared by all calls; each call sets its SimulationObject and reads
	/// GameObject right after Traverse.
	/// </summary>
	private SimulationObjectTraversal traversal;

	/// <summary>
	/// Set by the post hook and cleared at the start of each instantiate call, so after a call
	/// these name the last asset produced during it, or stay empty.
	/// </summary>
	private string lastInstanciedAssetPath;

	private string lastInstanciedAssetName;

	/// <summary>
	/// Original path of the remapping matched by the most recent pre hook, or empty when that hook
	/// matched none.
	/// </summary>
	private string lastPreHookOriginalAssetPath;

	private IDownloadableContentService DownloadableContentService
	{
		get;
		set;
	}

	public DefaultWorldEntityMapping()
	{
		lastInstanciedAssetPath = string.Empty;
		lastInstanciedAssetName = string.Empty;
		lastPreHookOriginalAssetPath = string.Empty;
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		xmlMappingDatabase = Databases.GetDatabase<XmlMapping>(false);
		// A null database is only logged; InstantiateOrGetObject then returns null.
		if (xmlMappingDatabase == null)
		{
			Diagnostics.LogError("Invalid null mapping database.");
		}
		traversal = new SimulationObjectTraversal();
		serviceContainer.AddService<IWorldEntityMappingService>(this);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		DownloadableContentService = Services.GetService<IDownloadableContentService>();
		// The pre hook calls DownloadableContentService without a null check, so it is attached
		// only when that service exists, and Unload detaches it under the same condition.
		if (DownloadableContentService != null)
		{
			GameObjectAddIn.PreHook += GameObjectAddIn_PreHook;
		}
		GameObjectAddIn.PostHook += GameObjectAddIn_PostHook;
	}

	public override void Unload()
	{
		GameObjectAddIn.PostHook -= GameObjectAddIn_PostHook;
		if (DownloadableContentService != null)
		{
			GameObjectAddIn.PreHook -= GameObjectAddIn_PreHook;
			DownloadableContentService = null;
		}
		base.Unload();
	}

	public string LastInstanciedObjectAssetPath()
	{
		return lastInstanciedAssetPath;
	}

	public string LastInstanciedObjectAssetName()
	{
		return lastInstanciedAssetName;
	}

	public GameObject Instantiate(string mappingName, SimulationObject simulationObject = null, InterpreterContext context = null)
	{
		XmlMapping xmlMapping = null;
		lastInstanciedAssetPath = string.Empty;
		lastInstanciedAssetName = string.Empty;
		if (xmlMappingDatabase.TryGetValue(mappingName, out xmlMapping))
		{
			traversal.SimulationObject = simulationObject;
			traversal.Traverse(xmlMapping.Nodes, context);
			if (traversal.GameObject != null)
			{
				return traversal.GameObject;
			}
		}
		return null;
	}

	public GameObject Instantiate(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null)
	{
		// Asserts that no GetPrefab call left the static policy switched, then forces Default
		// anyway.
		Diagnostics.Assert(GameObjectAddIn.GlobalPolicy == GameObjectAddIn.Policy.Default);
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Default;
		return InstantiateOrGetObject(gameEntity, mappingName, context);
	}

	public GameObject GetPrefab(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null)
	{
		// The policy is static, so it affects every GameObjectAddIn use until it is restored
		// below.
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.GetPrefab;
		GameObject result = InstantiateOrGetObject(gameEntity, mappingName, context);
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Default;
		return result;
	}

	private GameObject InstantiateOrGetObject(IGameEntity gameEntity, string mappingName, InterpreterContext context)
	{
		lastInstanciedAssetPath = string.Empty;
		lastInstanciedAssetName = string.Empty;
		if (xmlMappingDatabase == null)
		{
			return null;
		}
		// An explicit mapping name or context wins. Otherwise the entity must resolve each one
		// that is null, and failing to resolve either gives null.
		if (gameEntity is IWorldEntityMappingOverride)
		{
			if (mappingName == null && !(gameEntity as IWorldEntityMappingOverride).TryResolve(out mappingName))
			{
				return null;
			}
			if (context == null && !(gameEntity as IWorldEntityMappingOverride).TryResolve(out context))
			{
				return null;
			}
		}
		SimulationObject simulationObject = null;
		if (gameEntity is SimulationObjectWrapper)
		{
			simulationObject = (gameEntity as SimulationObjectWrapper).SimulationObject;
			if (string.IsNullOrEmpty(mappingName))
			{
				// Without a name, the simulation object's descriptor of type "Class" supplies it;
				// with no such descriptor the result is null.
				SimulationDescriptor descriptorFromType = (gameEntity as SimulationObjectWrapper).GetDescriptorFromType("Class");
				if (descriptorFromType == null)
				{
					return null;
				}
				mappingName = descriptorFromType.Name;
			}
		}
		XmlMapping xmlMapping = null;
		if (xmlMappingDatabase.TryGetValue(mappingName, out xmlMapping))
		{
			traversal.SimulationObject = simulationObject;
			traversal.Traverse(xmlMapping.Nodes, context);
			if (traversal.GameObject != null)
			{
				// Texture remapping runs only when the last pre hook recorded a remapping whose
				// definition has material data.
				if (!string.IsNullOrEmpty(lastPreHookOriginalAssetPath))
				{
					IDatabase<RemappingDefinition> database = Databases.GetDatabase<RemappingDefinition>(false);
					RemappingDefinition remappingDefinition;
					if (database != null && database.TryGetValue(lastPreHookOriginalAssetPath, out remappingDefinition))
					{
						if (remappingDefinition.MaterialData != null && remappingDefinition.MaterialData.Length > 0)
						{
							// Inactive children are included, so hidden meshes are remapped too.
							SkinnedMeshRenderer[] componentsInChildren = traversal.GameObject.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive: true);
							if (componentsInChildren != null)
							{
								for (int i = 0; i < componentsInChildren.Length; i++)
								{
									for (int j = 0; j < componentsInChildren[i].sharedMaterials.Length; j++)
									{
										string name = componentsInChildren[i].sharedMaterials[j].name;
										for (int k = 0; k < remappingDefinition.MaterialData.Length; k++)
										{
											// Shared material names are matched against the
											// definition's entries. Only the first entry with the
											// same name is used, and the break after its
											// properties ends the search.
											if (!(name == remappingDefinition.MaterialData[k].Name))
											{
												continue;
											}
											if (remappingDefinition.MaterialData[k].MaterialProperties == null || remappingDefinition.MaterialData[k].MaterialProperties.Length == 0)
											{
												break;
											}
											for (int l = 0; l < remappingDefinition.MaterialData[k].MaterialProperties.Length; l++)
											{
												string propertyName = remappingDefinition.MaterialData[k].MaterialProperties[l].Name;
												// Changes go to renderer.materials, Unity's
												// per-renderer material instances, so shared
												// material assets stay unchanged.
												if (!componentsInChildren[i].materials[j].HasProperty(propertyName))
												{
													Diagnostics.LogWarning("Material (name: '{0}') has no property (name: '{1}').", componentsInChildren[i].materials[j].name, propertyName);
													continue;
												}
												string textureFileName = remappingDefinition.MaterialData[k].MaterialProperties[l].TextureFileName;
												if (string.IsNullOrEmpty(textureFileName))
												{
													continue;
												}
												IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
												if (runtimeService != null && runtimeService.Runtime != null && runtimeService.Runtime.RuntimeModules != null)
												{
													// Modules are searched from last to first, so a
													// texture in a later module wins. A module without a
													// resources folder resolves the name through
													// Path.GetFullPath.
													for (int moduleIndex = runtimeService.Runtime.RuntimeModules.Count - 1; moduleIndex >= 0; moduleIndex--)
													{
														string path = textureFileName;
														path = ((runtimeService.Runtime.RuntimeModules[moduleIndex].ResourcesFolder != null) ? System.IO.Path.Combine(runtimeService.Runtime.RuntimeModules[moduleIndex].ResourcesFolder.FullName, textureFileName) : Cyrotor.Unity.Framework.Path.GetFullPath(textureFileName));
														if (!File.Exists(path))
														{
															continue;
														}
														Uri uri = new Uri(path);
														// The file is requested through a file URI and
														// polled until done, which blocks the calling thread
														// for the whole load.
														WWW textureRequest = new WWW(uri.AbsoluteUri);
														while (!textureRequest.isDone)
														{
															Thread.Sleep(0);
														}
														// A failed load logs a warning and falls through to
														// the next module. A successful load ends the
														// search, even when it produced no texture.
														if (!string.IsNullOrEmpty(textureRequest.error))
														{
															Diagnostics.LogWarning("Failed to load texture asset from file '{0}'.", uri);
															Diagnostics.LogWarning(textureRequest.error);
														}
														else
														{
															if (textureRequest.texture != null)
															{
																componentsInChildren[i].materials[j].SetTexture(propertyName, textureRequest.texture);
															}
															break;
														}
													}
												}
											}
											break;
										}
									}
								}
							}
						}
						return traversal.GameObject;
					}
				}
				return traversal.GameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Rewrites the requested asset path in place. If the restriction check succeeds with flag
	/// false and a non-empty substitute, the path is replaced and true is returned, skipping
	/// remapping. Otherwise a RemappingDefinition keyed by the path is recorded for later texture
	/// swaps, its RetargetPath (if set) replaces the path, and false is returned.
	/// </summary>
	private bool GameObjectAddIn_PreHook(ref string path)
	{
		lastPreHookOriginalAssetPath = string.Empty;
		bool flag = default(bool);
		string path2 = default(string);
		if (DownloadableContentService.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Mapping, path, out flag, out path2) && !flag && !string.IsNullOrEmpty(path2))
		{
			path = path2;
			return true;
		}
		IDatabase<RemappingDefinition> database = Databases.GetDatabase<RemappingDefinition>(false);
		RemappingDefinition value = null;
		if (database != null && database.TryGetValue(path, out value))
		{
			lastPreHookOriginalAssetPath = value.Path;
			if (!string.IsNullOrEmpty(value.RetargetPath))
			{
				path = value.RetargetPath;
			}
		}
		return false;
	}

	private bool GameObjectAddIn_PostHook(string path, GameObject gameObject, string name, bool instanciated)
	{
		// Only non-null objects update the record, and false is always returned.
		if (gameObject != null)
		{
			lastInstanciedAssetPath = path;
			lastInstanciedAssetName = name;
		}
		return false;
	}
}
