using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The graphic data the patch renderers of the default world view technique share: the instanced
/// meshes they fill, and the prefabs and graphic settings of the world's features (terrain
/// types, roads, resources, weather, orbs, anomalies, the edges of the world, trade routes). The
/// world's graphic assets fill it; what they do not fill stays empty, and the lookups then give
/// no prefab (an empty DecorationPrefabData, or null).
/// </summary>
[Serializable]
public class HxTechniqueGraphicData
{
	/// <summary>
	/// The number of terrain ids the world's geometry may hold (a byte).
	/// </summary>
	public const int GeometryTerrainIdCount = 256;

	/// <summary>
	/// The graphic data of each terrain type, by terrain mapping id.
	/// </summary>
	public OneTerrainTypeGraphicData[] TerrainTypeGraphicDatas = new OneTerrainTypeGraphicData[0];

	/// <summary>
	/// The terrain mapping id of each terrain id of the world's geometry (the terrain map's
	/// values); the same id until the assets say otherwise.
	/// </summary>
	public byte[] TerrainIdInGeometryToTerrainMappingId = HxTechniqueGraphicData.CreateIdentityTable();

	/// <summary>
	/// The road type of each terrain id of the world's geometry.
	/// </summary>
	public byte[] TerrainIdInGeometryToRoadIndex = new byte[HxTechniqueGraphicData.GeometryTerrainIdCount];

	/// <summary>
	/// The number of road levels each road type has in PackedRoadGraphicDatas (level 0: a plain
	/// road, level 1: the road of a city that has built its roads).
	/// </summary>
	public int RoadLevelPerRoadType = 2;

	/// <summary>
	/// The road pieces of each road type and level, at roadType * RoadLevelPerRoadType + level
	/// (road type 0, the road type of a terrain that names none, has no pieces until the assets
	/// give some).
	/// </summary>
	public RoadGraphicData[] PackedRoadGraphicDatas = new RoadGraphicData[]
	{
		new RoadGraphicData(),
		new RoadGraphicData()
	};

	public AllResourceFidsGraphicData AllResourceFidsGraphicDatas = new AllResourceFidsGraphicData();

	/// <summary>
	/// The weather's graphic data; null when the world shows no weather.
	/// </summary>
	public AllWeatherGraphicData AllWeatherGraphicDatas;

	public AllOrbGraphicData AllOrbGraphicDatas = new AllOrbGraphicData();

	/// <summary>
	/// The graphic data of each anomaly type, by the anomaly map's value.
	/// </summary>
	public AnomalyTypeGraphicData[] AnomalyTypeGraphicDatas = new AnomalyTypeGraphicData[0];

	public EdgeOfTheWorldData EdgeOfTheWorldDatas = new EdgeOfTheWorldData();

	public TradeRouteGraphicData TradeRouteGraphicDatas = new TradeRouteGraphicData();

	/// <summary>
	/// The names of the sound ambiances the world view keeps statistics of.
	/// </summary>
	public List<StaticString> SoundAmbianceNames = new List<StaticString>();

	[NonSerialized]
	private InstanciedMeshHolders instanciedMeshHolders;

	[NonSerialized]
	private Dictionary<string, GameObject> prefabCopies;

	[NonSerialized]
	private OneTerrainTypeGraphicData undecoratedTerrainTypeGraphicData;

	public InstanciedMeshHolders InstanciedMeshHolders
	{
		get
		{
			if (this.instanciedMeshHolders == null)
			{
				this.instanciedMeshHolders = new InstanciedMeshHolders();
			}
			return this.instanciedMeshHolders;
		}
	}

	/// <summary>
	/// The graphic data of the terrain type the world's geometry calls by that id: a terrain type
	/// the assets give none shows no decoration (an empty graphic data); null when the id is not
	/// one of the geometry's.
	/// </summary>
	public OneTerrainTypeGraphicData GetOneTerrainTypeGraphicDataFromGeometryIndex(int geometryIndex)
	{
		if (geometryIndex < 0 || geometryIndex >= this.TerrainIdInGeometryToTerrainMappingId.Length)
		{
			return null;
		}
		int terrainMappingId = this.TerrainIdInGeometryToTerrainMappingId[geometryIndex];
		if (terrainMappingId < this.TerrainTypeGraphicDatas.Length && this.TerrainTypeGraphicDatas[terrainMappingId] != null)
		{
			return this.TerrainTypeGraphicDatas[terrainMappingId];
		}
		if (this.undecoratedTerrainTypeGraphicData == null)
		{
			this.undecoratedTerrainTypeGraphicData = new OneTerrainTypeGraphicData();
		}
		return this.undecoratedTerrainTypeGraphicData;
	}

	/// <summary>
	/// The graphic data of that anomaly type; null for no anomaly or an anomaly with none.
	/// </summary>
	public AnomalyTypeGraphicData GetAnomalyTypeGraphicData(int anomalyType)
	{
		if (anomalyType < 0 || anomalyType >= this.AnomalyTypeGraphicDatas.Length)
		{
			return null;
		}
		return this.AnomalyTypeGraphicDatas[anomalyType];
	}

	/// <summary>
	/// A copy of the prefab loaded from that resource path, made once and kept (the callers
	/// instantiate the copy, not the asset); null when there is no such prefab.
	/// </summary>
	public GameObject GetOrCreatePrefabCopy(string prefabPath, bool active)
	{
		if (string.IsNullOrEmpty(prefabPath))
		{
			return null;
		}
		if (this.prefabCopies == null)
		{
			this.prefabCopies = new Dictionary<string, GameObject>();
		}
		GameObject copy;
		if (this.prefabCopies.TryGetValue(prefabPath, out copy) && copy != null)
		{
			return copy;
		}
		GameObject prefab = Resources.Load<GameObject>(prefabPath);
		if (prefab == null)
		{
			return null;
		}
		copy = UnityEngine.Object.Instantiate<GameObject>(prefab);
		copy.name = prefab.name;
		copy.SetActive(active);
		this.prefabCopies[prefabPath] = copy;
		return copy;
	}

	/// <summary>
	/// One of the prefabs, picked by weight with the random value (the same value always picks
	/// the same prefab); an empty prefab when there is none.
	/// </summary>
	public static DecorationPrefabData PickPrefabData(DecorationPrefabData[] prefabDatas, int randomValue)
	{
		if (prefabDatas == null || prefabDatas.Length == 0)
		{
			return default(DecorationPrefabData);
		}
		int totalWeight = 0;
		for (int index = 0; index < prefabDatas.Length; index++)
		{
			totalWeight += Math.Max(0, prefabDatas[index].Weight);
		}
		if (totalWeight <= 0)
		{
			return prefabDatas[HxTechniqueGraphicData.PositiveModulo(randomValue, prefabDatas.Length)];
		}
		int pick = HxTechniqueGraphicData.PositiveModulo(randomValue, totalWeight);
		for (int index = 0; index < prefabDatas.Length; index++)
		{
			int weight = Math.Max(0, prefabDatas[index].Weight);
			if (pick < weight)
			{
				return prefabDatas[index];
			}
			pick -= weight;
		}
		return prefabDatas[prefabDatas.Length - 1];
	}

	/// <summary>
	/// The prefab at that index, the index wrapping around the array (negative ones too); an
	/// empty prefab when there is none.
	/// </summary>
	public static DecorationPrefabData GetWrappedPrefabData(DecorationPrefabData[] prefabDatas, int index)
	{
		if (prefabDatas == null || prefabDatas.Length == 0)
		{
			return default(DecorationPrefabData);
		}
		return prefabDatas[HxTechniqueGraphicData.PositiveModulo(index, prefabDatas.Length)];
	}

	private static int PositiveModulo(int value, int modulo)
	{
		int result = value % modulo;
		return (result < 0) ? (result + modulo) : result;
	}

	private static byte[] CreateIdentityTable()
	{
		byte[] table = new byte[HxTechniqueGraphicData.GeometryTerrainIdCount];
		for (int index = 0; index < table.Length; index++)
		{
			table[index] = (byte)index;
		}
		return table;
	}

	/// <summary>
	/// The graphic data of one terrain type: how its decorations are placed on the ground and the
	/// prefabs of its vegetation, cliffs, ridges and edges of the world.
	/// </summary>
	[Serializable]
	public class OneTerrainTypeGraphicData
	{
		public TerrainTypeCategory Category = TerrainTypeCategory.Land;

		/// <summary>
		/// The geometry the decorations of this terrain are picked on, and the part of it they
		/// accept (Hx.Geometry.WorldMeshes.EncodingValues masks).
		/// </summary>
		public int PickMask = int.MaxValue;

		public int IncludePickMask = int.MaxValue;

		/// <summary>
		/// How far from the tile's height, in levels, a decoration may stand.
		/// </summary>
		public float PickHeightTolerance = 0.5f;

		/// <summary>
		/// The road type of the roads on this terrain.
		/// </summary>
		public int RoadIndex;

		public DecorationPrefabData[] VegetationPrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData[] EdgesOfTheWorldPrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData[] CliffPrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData[] SmallCliffPrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData[] Cliff2DPrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData[] SmallCliff2DPrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData[] RidgePrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData GetVegetationPrefabData(int randomValue)
		{
			return HxTechniqueGraphicData.PickPrefabData(this.VegetationPrefabDatas, randomValue);
		}

		public DecorationPrefabData GetEdgesOfTheWorldPrefabData(int randomValue)
		{
			return HxTechniqueGraphicData.PickPrefabData(this.EdgesOfTheWorldPrefabDatas, randomValue);
		}

		/// <summary>
		/// A cliff piece: a small one or a full one, for the 3D or the 2D view.
		/// </summary>
		public DecorationPrefabData GetCliffPrefabData(int randomValue, bool smallCliffSize, bool cliff2D)
		{
			DecorationPrefabData[] prefabDatas;
			if (cliff2D)
			{
				prefabDatas = smallCliffSize ? this.SmallCliff2DPrefabDatas : this.Cliff2DPrefabDatas;
			}
			else
			{
				prefabDatas = smallCliffSize ? this.SmallCliffPrefabDatas : this.CliffPrefabDatas;
			}
			return HxTechniqueGraphicData.PickPrefabData(prefabDatas, randomValue);
		}

		public DecorationPrefabData GetRidgePrefabData(int randomValue)
		{
			return HxTechniqueGraphicData.PickPrefabData(this.RidgePrefabDatas, randomValue);
		}

		public enum TerrainTypeCategory
		{
			Land,
			InlandWater
		}
	}

	/// <summary>
	/// The pieces a road is made of on one tile, by the directions it leaves the tile in.
	/// </summary>
	[Serializable]
	public class RoadGraphicData
	{
		public DecorationPrefabData HalfRoad;

		public DecorationPrefabData Road60;

		public DecorationPrefabData Road120;

		public DecorationPrefabData Road180;

		public DecorationPrefabData Cross120And180;

		public DecorationPrefabData Cross120And240;

		public DecorationPrefabData Cross180And240;

		public DecorationPrefabData RoundAbout;
	}

	/// <summary>
	/// The prefabs of the resources shown on the tiles: the exploited tiles of a city and the
	/// income of each resource (positive and negative), in the order of the world's resources.
	/// </summary>
	[Serializable]
	public class AllResourceFidsGraphicData
	{
		public DecorationPrefabData CityExploitationHexaData;

		public DecorationPrefabData[] FidsIncomePrefabData = new DecorationPrefabData[0];

		public DecorationPrefabData[] NegativeFidsIncomePrefabData = new DecorationPrefabData[0];
	}

	/// <summary>
	/// The graphic data of the weather types (type 0 is no weather; type n is WeatherGraphicDatas
	/// [n - 1]), with the effects shown, kept for reuse when they are taken off.
	/// </summary>
	[Serializable]
	public class AllWeatherGraphicData
	{
		/// <summary>
		/// How many effects of one weather type are kept, inactive, for reuse.
		/// </summary>
		public int MaxKeptFxPerWeatherType = 16;

		public OneWeatherGraphicData[] WeatherGraphicDatas = new OneWeatherGraphicData[0];

		[NonSerialized]
		private Dictionary<int, Stack<GameObject>> keptFxs;

		/// <summary>
		/// The highest weather type.
		/// </summary>
		public int MaxWeatherType
		{
			get
			{
				return this.WeatherGraphicDatas.Length;
			}
		}

		/// <summary>
		/// The reach of the weather type's effect: 1 for one effect on each tile, 2 for one effect
		/// at the centre of a tile and its neighbours; 0 for no weather.
		/// </summary>
		public int WeatherFxRadius(int weatherType)
		{
			OneWeatherGraphicData weatherGraphicData = this.GetWeatherGraphicData(weatherType);
			return (weatherGraphicData != null) ? weatherGraphicData.FxRadius : 0;
		}

		public DecorationPrefabData GetWeatherDecorationPrefabData(int weatherType, int randomValue)
		{
			OneWeatherGraphicData weatherGraphicData = this.GetWeatherGraphicData(weatherType);
			if (weatherGraphicData == null)
			{
				return default(DecorationPrefabData);
			}
			return HxTechniqueGraphicData.PickPrefabData(weatherGraphicData.DecorationPrefabDatas, randomValue);
		}

		/// <summary>
		/// An effect of the weather type, active: one kept earlier, or a new one; null when the
		/// type has no effect.
		/// </summary>
		public GameObject GetOrCreateFx(int weatherType)
		{
			Stack<GameObject> kept;
			if (this.keptFxs != null && this.keptFxs.TryGetValue(weatherType, out kept))
			{
				while (kept.Count > 0)
				{
					GameObject keptFx = kept.Pop();
					if (keptFx != null)
					{
						keptFx.SetActive(true);
						return keptFx;
					}
				}
			}
			OneWeatherGraphicData weatherGraphicData = this.GetWeatherGraphicData(weatherType);
			if (weatherGraphicData == null || weatherGraphicData.FxPrefab == null)
			{
				return null;
			}
			GameObject fx = UnityEngine.Object.Instantiate<GameObject>(weatherGraphicData.FxPrefab);
			fx.SetActive(true);
			return fx;
		}

		/// <summary>
		/// Takes an effect off: it is kept, inactive, for the next GetOrCreateFx of its type while
		/// there is room, destroyed otherwise.
		/// </summary>
		public void ReleaseOrKeepFx(GameObject fx, int weatherType)
		{
			if (fx == null)
			{
				return;
			}
			if (this.keptFxs == null)
			{
				this.keptFxs = new Dictionary<int, Stack<GameObject>>();
			}
			Stack<GameObject> kept;
			if (!this.keptFxs.TryGetValue(weatherType, out kept))
			{
				kept = new Stack<GameObject>();
				this.keptFxs.Add(weatherType, kept);
			}
			if (kept.Count < this.MaxKeptFxPerWeatherType)
			{
				fx.SetActive(false);
				fx.transform.parent = null;
				kept.Push(fx);
				return;
			}
			UnityEngine.Object.Destroy(fx);
		}

		private OneWeatherGraphicData GetWeatherGraphicData(int weatherType)
		{
			if (weatherType <= 0 || weatherType > this.WeatherGraphicDatas.Length)
			{
				return null;
			}
			return this.WeatherGraphicDatas[weatherType - 1];
		}
	}

	[Serializable]
	public class OneWeatherGraphicData
	{
		/// <summary>
		/// 1: one effect on each tile; 2: one effect for a tile and its neighbours.
		/// </summary>
		public int FxRadius = 1;

		public GameObject FxPrefab;

		public DecorationPrefabData[] DecorationPrefabDatas = new DecorationPrefabData[0];
	}

	/// <summary>
	/// The prefabs of the orbs, by the orb map's value (1 the first), with the effect shown when
	/// they are harvested.
	/// </summary>
	[Serializable]
	public class AllOrbGraphicData
	{
		public DecorationPrefabData[] PrefabDatas = new DecorationPrefabData[0];

		public GameObject[] HarvestFxPrefabs = new GameObject[0];

		/// <summary>
		/// The prefab of the orbs of that map value (the last one for higher values), and its
		/// index; -1 and an empty prefab for no orb or no prefab.
		/// </summary>
		public DecorationPrefabData GetPrefabData(int orbValue, out int prefabDataIndex)
		{
			if (orbValue <= 0 || this.PrefabDatas.Length == 0)
			{
				prefabDataIndex = -1;
				return default(DecorationPrefabData);
			}
			prefabDataIndex = Math.Min(orbValue, this.PrefabDatas.Length) - 1;
			return this.PrefabDatas[prefabDataIndex];
		}

		public GameObject GetPrefabFx(int prefabDataIndex)
		{
			if (prefabDataIndex < 0 || prefabDataIndex >= this.HarvestFxPrefabs.Length)
			{
				return null;
			}
			return this.HarvestFxPrefabs[prefabDataIndex];
		}
	}

	[Serializable]
	public class AnomalyTypeGraphicData
	{
		public DecorationPrefabData[] PrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData GetPrefabData(int randomValue)
		{
			return HxTechniqueGraphicData.PickPrefabData(this.PrefabDatas, randomValue);
		}
	}

	/// <summary>
	/// The pieces of scenery at the edges of the world: along the north edge (one for each patch
	/// column) and along the east and west edges (one for each patch row), taken in turn.
	/// </summary>
	[Serializable]
	public class EdgeOfTheWorldData
	{
		public DecorationPrefabData[] NorthPrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData[] EastWestPrefabDatas = new DecorationPrefabData[0];

		public DecorationPrefabData GetNorthPrefabData(int index)
		{
			return HxTechniqueGraphicData.GetWrappedPrefabData(this.NorthPrefabDatas, index);
		}

		public DecorationPrefabData GetEastWestPrefabData(int index)
		{
			return HxTechniqueGraphicData.GetWrappedPrefabData(this.EastWestPrefabDatas, index);
		}
	}

	/// <summary>
	/// The prefabs of the trade routes: the dotted line, the ends at the two cities, and the
	/// income of each property the route yields (positive and negative, in the order of the
	/// property names).
	/// </summary>
	[Serializable]
	public class TradeRouteGraphicData
	{
		public DecorationPrefabData DotLine00;

		public DecorationPrefabData StartCityCenter00;

		public DecorationPrefabData EndCityCenter00;

		public StaticString[] TradeRouteIncomePropertyNames = new StaticString[0];

		public DecorationPrefabData[] FidsIncomePrefabData = new DecorationPrefabData[0];

		public DecorationPrefabData[] NegativeFidsIncomePrefabData = new DecorationPrefabData[0];
	}
}
