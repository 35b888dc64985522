/*
 * Abstract base for panels that draw world labels for one layer type T. After a game loads, it
 * follows the world view's technique changes; each change detaches from the previous layer and
 * culling service, then picks up the camera, the layer of type T, the culling and factory services
 * from the new technique. Culling updates call RefreshLayerLabel while the panel is visible; layer
 * fade-in shows the panel and fade-out completion hides it. Subclasses supply per-item binding,
 * list refresh and hiding.
 */
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;

public abstract class LabelLayerPanel<T> : GuiPlayerControllerPanel where T : Layer
{
	public Transform LabelPrefab;

	public AgeTransform LabelsTable;

	protected ICameraController cameraController;

	/// <summary>
	/// Assigned once in OnLoad, so every table refresh passes the same delegate instance.
	/// </summary>
	protected AgeTransform.RefreshTableItem<IWorldEntityWithCulling> refreshWorldEntityBinding;

	[Ancillary]
	protected IWorldEntityCullingService WorldEntityCullingService { get; set; }

	[Ancillary]
	protected IWorldPositionningService WorldPositionningService { get; set; }

	[Ancillary]
	protected IWorldEntityFactoryService WorldEntityFactoryService { get; set; }

	[Ancillary]
	protected IVisibilityService VisibilityService { get; set; }

	/// <summary>
	/// Incremented every FixedUpdate and reset to zero on show; subclasses use it to throttle work.
	/// </summary>
	protected int Counter { get; set; }

	public T LabelLayer { get; protected set; }

	protected WorldViewTechnique WorldViewTechnique { get; set; }

	public override void Unbind()
	{
		// Hides all labels before the base class unbinds.
		this.UnbindAndHideLabels(0);
		base.Unbind();
	}

	protected virtual void FixedUpdate()
	{
		this.Counter++;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshWorldEntityBinding = this.RefreshWorldEntityBinding;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IViewService service = Services.GetService<IViewService>();
		Diagnostics.Assert(service != null);
		WorldView worldView = service.FindByType(typeof(WorldView)) as WorldView;
		// Without a world view the error is logged and loading stops, leaving the positioning and
		// visibility services unset.
		if (worldView == null)
		{
			Diagnostics.LogError("The current view is not the world view. View type = '{0}'.", new object[]
			{
				service.CurrentView.GetType()
			});
			yield break;
		}
		worldView.WorldViewTechniqueChange += this.WorldView_WorldViewTechniqueChanged;
		// The event only reports later changes, so a technique that is already current is applied
		// immediately as Loaded.
		if (worldView.CurrentWorldViewTechnique != null)
		{
			this.WorldView_WorldViewTechniqueChanged(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Loaded, worldView.CurrentWorldViewTechnique));
		}
		this.WorldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		this.VisibilityService = base.Game.Services.GetService<IVisibilityService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.Counter = 0;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.cameraController = null;
		this.WorldPositionningService = null;
		this.VisibilityService = null;
		// Passing Released makes the handler only detach from the layer and culling service.
		this.WorldView_WorldViewTechniqueChanged(this, new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Released, null));
		IViewService service = Services.GetService<IViewService>();
		Diagnostics.Assert(service != null);
		WorldView worldView = service.FindByType(typeof(WorldView)) as WorldView;
		if (worldView != null)
		{
			worldView.WorldViewTechniqueChange -= this.WorldView_WorldViewTechniqueChanged;
		}
		// Label children are destroyed before Unbind hides them.
		this.LabelsTable.DestroyAllChildren();
		this.Unbind();
		base.OnUnloadGame(game);
	}

	protected abstract void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index);

	protected abstract void RefreshLayerLabel();

	protected abstract void UnbindAndHideLabels(int startIndex = 0);

	/// <summary>
	/// Always detaches first, so repeated calls never stack subscriptions; it stops after detaching
	/// when there is no technique or the action is Releasing or Released.
	/// </summary>
	protected virtual void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
	{
		if (this.LabelLayer != null)
		{
            LabelLayer.FadeInBegin -= Layer_FadeInBegin;
            LabelLayer.FadeOutComplete -= Layer_FadeOutComplete;
			this.LabelLayer = (T)((object)null);
		}
		if (this.WorldEntityCullingService != null)
		{
			this.WorldEntityCullingService.WorldEntityCullingUpdate -= this.WorldEntityCullingService_WorldEntityCullingUpdate;
			this.WorldEntityCullingService = null;
		}
		this.WorldViewTechnique = null;
		if (e.WorldViewTechnique == null || e.Action == WorldViewTechniqueChangeAction.Releasing || e.Action == WorldViewTechniqueChangeAction.Released)
		{
			return;
		}
		this.WorldViewTechnique = e.WorldViewTechnique;
		this.cameraController = this.WorldViewTechnique.WorldView.CameraController;
		ILayerService service = this.WorldViewTechnique.GetService<ILayerService>();
		Diagnostics.Assert(service != null);
		this.LabelLayer = service.GetLayer<T>() as T;
		if (this.LabelLayer != null)
		{
            LabelLayer.FadeInBegin += Layer_FadeInBegin;
            LabelLayer.FadeOutComplete += Layer_FadeOutComplete;
		}
		this.WorldEntityCullingService = this.WorldViewTechnique.GetService<IWorldEntityCullingService>();
		if (this.WorldEntityCullingService != null)
		{
			this.WorldEntityCullingService.WorldEntityCullingUpdate += this.WorldEntityCullingService_WorldEntityCullingUpdate;
		}
		this.WorldEntityFactoryService = this.WorldViewTechnique.GetService<IWorldEntityFactoryService>();
		// Content is refreshed right away only if the panel is already shown.
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	protected virtual void WorldEntityCullingService_WorldEntityCullingUpdate(object sender, WorldEntityCullingUpdateEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshLayerLabel();
		}
	}

    /// <summary>
    /// Fade-in shows the panel with no parameters, and fade-out completion hides it.
    /// </summary>
    void Layer_FadeInBegin(object sender, System.EventArgs e)
    {
        this.Show(new object[0]);
    }

    void Layer_FadeOutComplete(object sender, System.EventArgs e)
    {
        this.Hide(false);
    }
}
