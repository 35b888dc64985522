#define DEBUG_WORLDVIEW_STATISTICS
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xml.Serialization.Compatibility;
using UnityEngine;

public class DefaultWorldViewStatistics : WorldViewTechniqueAncillary, IService, IWorldViewStatisticsService
{
    private readonly Dictionary<StaticString, RenderStatistics> renderStatistics = new Dictionary<StaticString, RenderStatistics>();
    private WorldViewStatisticsContent[] worldViewStatisticsArray;
    private RenderStatistics[] renderStatisticArrays;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private WorldController worldController;
    private WorldRenderer worldRenderer;
    private int tilesCount;
    public event EventHandler ReferenceEmpireChanged;

    public DefaultWorldViewStatistics()
    {
    }

    public Empire ReferenceEmpire
    {
        get
        {
            if (this.playerControllerRepositoryService == null || this.playerControllerRepositoryService.ActivePlayerController == null)
            {
                return null;
            }

            return this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        }
    }

    public IEnumerable<RenderStatistics> Statistics
    {
        get
        {
            return this.renderStatistics.Values;
        }
    }

    public override IEnumerator Load()
    {
        yield return base.Load();
 
        DefaultWorldViewTechnique technique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        Diagnostics.Assert(technique != null);
        HxTechniqueGraphicData techniqueGraphicData = technique.HxTechniqueGraphicData;
        Diagnostics.Assert(techniqueGraphicData != null);

        Diagnostics.Assert(techniqueGraphicData.SoundAmbianceNames.Count > 0);
        renderStatisticArrays = new RenderStatistics[techniqueGraphicData.SoundAmbianceNames.Count];
        worldViewStatisticsArray = new WorldViewStatisticsContent[techniqueGraphicData.SoundAmbianceNames.Count];

        for (int i = 0; i < renderStatisticArrays.Length; ++i)
        {
            renderStatisticArrays[i] = new RenderStatistics(techniqueGraphicData.SoundAmbianceNames[i]);
            worldViewStatisticsArray[i] = new WorldViewStatisticsContent(techniqueGraphicData.SoundAmbianceNames[i], 0, 0);
        }

        Diagnostics.Assert(worldRenderer != null);
        worldRenderer.PostDraw += WorldRenderer_PostDraw;
    }

    public override void Unload()
    {
        base.Unload();

        this.worldController = null;
        this.playerControllerRepositoryService = null;

        if (this.renderStatistics    != null)    this.renderStatistics.Clear();
        if (this.worldRenderer        != null)    this.worldRenderer.PostDraw -= WorldRenderer_PostDraw;

        this.worldRenderer = null;

        this.renderStatisticArrays = null;
    }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        if (this.WorldViewTechnique == null)
        {
            throw new InvalidOperationException("Invalid null technique.");
        }

        this.worldController = this.WorldViewTechnique.WorldController;
        Diagnostics.Assert(this.worldController != null);

        this.worldRenderer = this.worldController.GetComponent<WorldRenderer>();
        Diagnostics.Assert(this.worldRenderer != null);

        var gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null && gameService.Game != null);

        this.playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;

        serviceContainer.AddService<IWorldViewStatisticsService>(this);
    }

    public RenderStatistics GetStatistics(StaticString statisticName)
    {
        if (StaticString.IsNullOrEmpty(statisticName))
        {
            throw new ArgumentNullException("statisticName");
        }

        Diagnostics.Assert(this.renderStatistics != null);
        if (this.renderStatistics.ContainsKey(statisticName) == false)
        {
            return null;
        }

        return this.renderStatistics[statisticName];
    }

    public void Draw(WorldViewStatisticsContent[] patchRenderStatistics, float patchPanoramic)
    {
        Diagnostics.Assert(this.renderStatistics != null);
        Diagnostics.Assert(patchRenderStatistics != null);
        Diagnostics.Assert(patchRenderStatistics.Length == worldViewStatisticsArray.Length);

        float pp = Mathf.Clamp((patchPanoramic / 2) + 0.5f, 0, 1);
        float cc = 1 - Mathf.Clamp01(Mathf.Abs(patchPanoramic));
        for (int i = 0; i < patchRenderStatistics.Length; i++)
        {
            var wvs = patchRenderStatistics[i];
            if (wvs.NumberOfTiles == 0) continue;
            var visibles = Mathf.RoundToInt( pp * wvs.NumberOfTiles + cc * wvs.Panoramic * wvs.NumberOfTiles / 2);
            visibles = Mathf.Clamp(visibles, 0, wvs.NumberOfTiles);

            tilesCount += wvs.NumberOfTiles;

            worldViewStatisticsArray[i].AddTile(wvs.NumberOfTiles, visibles);

#if DEBUG_WORLDVIEW_STATISTICS
            Diagnostics.Assert(worldViewStatisticsArray[i].NumberOfTiles > 0 );
#endif
        }
    }

    public void RegisterStatistics(StaticString statisticsName, float occupationPercent, float panoramic)
    {
        if (StaticString.IsNullOrEmpty(statisticsName))
        {
            throw new ArgumentNullException("statisticsName");
        }

        Diagnostics.Assert(this.renderStatistics != null);

        if (!this.renderStatistics.ContainsKey(statisticsName))
        {
            this.renderStatistics.Add(statisticsName, new RenderStatistics(statisticsName));
        }

        Diagnostics.Assert(this.renderStatistics[statisticsName] != null);
        this.renderStatistics[statisticsName].OccupationPercent = occupationPercent;
        this.renderStatistics[statisticsName].Panoramic = panoramic;
    }

    protected override void Releasing()
    {
        this.worldController = null;
        this.renderStatistics.Clear();
        if (this.playerControllerRepositoryService != null)
        {
            this.playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
            this.playerControllerRepositoryService = null;
        }

        base.Releasing();
    }

    private void WorldRenderer_PostDraw(object sender, Camera camera, bool inAScreenShotFrame)
    {
        Diagnostics.Assert(worldViewStatisticsArray != null);
        // put statistique sound on good values
        for (int i = 0; i < worldViewStatisticsArray.Length; ++i)
        {
            RegisterStatistics(worldViewStatisticsArray[i].StatisticName, worldViewStatisticsArray[i].GetScreenOccupationPercent(tilesCount), worldViewStatisticsArray[i].Panoramic );
        }
        tilesCount = 0;

        // reinit for next frame.
        for (int i = 0; i < worldViewStatisticsArray.Length; ++i)
        {
            worldViewStatisticsArray[i].Clear();
#if DEBUG_WORLDVIEW_STATISTICS
            Diagnostics.Assert(worldViewStatisticsArray[i].NumberOfTiles == 0 );
#endif
        }
    }

    private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        if (this.ReferenceEmpireChanged != null)
        {
            this.ReferenceEmpireChanged(this, null);
        }
    }

    public class RenderStatistics
    {
        public RenderStatistics(StaticString statisticsName)
        {
            this.StatisticsName = statisticsName;
            this.OccupationPercent = 0.0f;
            this.Panoramic = 0.0f;
        }

        public float OccupationPercent { get; set; }

        public float Panoramic { get; set; }
        public StaticString StatisticsName { get; private set; }
    }
}
