/*
 * Service that registers named render statistics with an occupation percent and a panoramic value,
 * and draws per-patch content. It exposes the statistics and a reference empire, and raises
 * ReferenceEmpireChanged.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IWorldViewStatisticsService : IService
{
	event EventHandler ReferenceEmpireChanged;

	IEnumerable<DefaultWorldViewStatistics.RenderStatistics> Statistics { get; }

	Empire ReferenceEmpire { get; }

	void Draw(WorldViewStatisticsContent[] patchRenderStatistics, float patchPanoramic);

	void RegisterStatistics(StaticString statisticsName, float occupationPercent, float panoramic);

	DefaultWorldViewStatistics.RenderStatistics GetStatistics(StaticString statisticName);
}
