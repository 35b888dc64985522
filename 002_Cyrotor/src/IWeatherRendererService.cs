/*
 * Exposes weather render data: size, a Color32 buffer, a color weight, availability and load
 * flags, a modification date, and a forced refresh.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IWeatherRendererService : IService
{
	int OverallModificationDate { get; }

	bool Available { get; }

	bool Loaded { get; }

	int Width { get; }

	int Height { get; }

	Color32[] ColorBuffer { get; }

	Vector2 ColorWeight { get; }

	void ForceRefresh();
}
