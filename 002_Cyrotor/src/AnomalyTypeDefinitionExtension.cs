using Cyrotor;

public static class AnomalyTypeDefinitionExtension
{
	/// <summary>
	/// The name of the anomaly type of that number, as TerrainTypeNameExtension.TryGetValue does
	/// for terrains: false, with anomalyTypeName left untouched, when the table has no named entry
	/// there (as for the tiles without an anomaly).
	/// </summary>
	public static bool TryGetValue(this AnomalyTypeDefinition[] array, int anomalyTypeId, ref StaticString anomalyTypeName)
	{
		if (array == null || anomalyTypeId < 0 || anomalyTypeId >= array.Length || array[anomalyTypeId] == null || StaticString.IsNullOrEmpty(array[anomalyTypeId].Value))
		{
			return false;
		}

		anomalyTypeName = array[anomalyTypeId].Value;
		return true;
	}
}
