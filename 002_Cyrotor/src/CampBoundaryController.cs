using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;



public class CampBoundaryController : Cyrotor.Unity.Framework.Behaviour
{
	// camp object in war
	private Camp camp;
	
	// camp boundary prefab
	[SerializeField]
    private GameObject campboundaryPrefab;
    
    // camp boundary gameObject from prefab
    private GameObject campboundaryGameObject;
    
    // world decoration gameObject controller
    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;
    
    // base owner empire index
    private int ownerEmpireIndex = -1;

	private WorldArea WorldArea { get; set; }

	/// <summary>
	/// Create an Initialize.
	/// </summary>
	/// <param name="camp">Camp.</param>
	public virtual void Initialize(Camp camp)
	{
		this.camp = camp;
        // The owner index is kept so later swap events can be compared against the current owner.
        this.ownerEmpireIndex = camp.Empire.Index;
        
        // create camp boundary
        this.CreateCampBoundaryIFN(camp);

        // create exploitation fids
        this.CreateCampHexFidsIFN(camp);
		
		// listen to eventRiase to determine when empire change (swap)
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// Must be removed in Release; otherwise the event service keeps this controller alive
			// and calls it after release.
			eventService.EventRaise += this.EventService_EventRaise;
		}
		
			
		// add listener for camp district collection change
		this.camp.CampDistrictCollectionChange += this.Camp_DistrictCollectionChange;
	}

	public void Release()
	{
		UnityEngine.MeshFilter meshFilter = this.campboundaryGameObject.GetComponent<UnityEngine.MeshFilter>();
		// The mesh accessor returns an instance owned by this object, so it is destroyed here
		// rather than leaked.
		UnityEngine.Object.DestroyImmediate(meshFilter.mesh, true);
		meshFilter.mesh = null;

		
		if (this.worldEntityHelperContent != null)
		{
			// Clearing removes the spawned instanced hexes from the terrain patch.
			this.worldEntityHelperContent.Clear();
			this.worldEntityHelperContent = null;
		}
		
		this.WorldArea = null;
		this.ownerEmpireIndex = -1;
		
		// remove event listener
		IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaise -= this.EventService_EventRaise;
		}

		// remove listener for camp district collection change
		this.camp.CampDistrictCollectionChange -= this.Camp_DistrictCollectionChange;
	}


	// Create camp boundary.
	private void CreateCampBoundaryIFN(Camp camp)
	{
        // Create camp boundary prefab under the base prefab gameobject
        this.campboundaryGameObject = Instantiate(campboundaryPrefab);
        Diagnostics.Assert(this.campboundaryGameObject != null);
        // Parenting under this object ties the boundary to the camp object's lifetime and
        // transform.
        this.campboundaryGameObject.transform.SetParent(transform);


		// 'the camp boundary has an WorldAreaHexagonRenderer component, check!
		WorldAreaHexagonRenderer worldAreaHexagonRenderer = this.campboundaryGameObject.GetComponent<WorldAreaHexagonRenderer>();
		Diagnostics.Assert(worldAreaHexagonRenderer != null);


		// WorldArea is built only the first time; later district changes rebuild it in
		// RegenerateCampBoundary.
		if (this.WorldArea == null)
		{
			this.WorldArea = new WorldArea();
			for (int i = 0; i < camp.Districts.Count; i++)
			{
				this.WorldArea.WorldPositions.Add(camp.Districts[i].WorldPosition);
            }
		}


		// Set Camp boundary renderer
        IViewService gameViewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
        WorldView worldView = gameViewService.CurrentView as WorldView;
        IGlobalPositionningService globalPositionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
        
        // Set world area and allied empire color
        worldAreaHexagonRenderer.SetColor(camp.City.Empire.Color);
        worldAreaHexagonRenderer.SetWorldArea(this.WorldArea.WorldPositions, camp.WorldPosition, globalPositionningService);
       	worldAreaHexagonRenderer.SetMaterialSelectionStatus(false, true, true);
		// Gives the boundary a 0.5 second fade-out when it is destroyed instead of vanishing
		// abruptly.
		worldAreaHexagonRenderer.SetOnDestroyLaunchAutokillAnimation(0.5f);
	}

	/// <summary>
	/// Create hex fids under camp boundary.
	/// </summary>
	/// <param name="camp">Camp.</param>
	private void CreateCampHexFidsIFN(Camp camp)
	{
		// The hexes are spawned only once per controller until Release clears the content.
		if(this.worldEntityHelperContent != null)
		{
			return;
		}

		WorldPatch worldPatch = null;
		Transform parent = this.transform.parent;
		// Walks up the hierarchy to the enclosing world patch, since hex instances are placed in
		// patch space.
		while(worldPatch == null && null != parent)
		{
			worldPatch = parent.GetComponent<WorldPatch>();
			parent = parent.parent;
		}

		if(worldPatch == null)
		{
			// With no patch or terrain renderer there is nowhere to put the hexes, so they are
			// skipped without error.
			return;
		}

		AbstractTerrainPatchRenderer terrainPatchRenderer = null;
		bool isOK = worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out terrainPatchRenderer);

		if(isOK == false || terrainPatchRenderer == null)
		{
			return;
		}

		// empty Instanciation guide
		this.worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent();

        IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
        WorldView wView = viewService.CurrentView as WorldView;
		DefaultWorldViewTechnique defaultWorldViewTechnique = wView.CurrentWorldViewTechnique as DefaultWorldViewTechnique;
		
		// instancing block
		InstanciedMeshBlock fidsInstanciedMeshBlock = this.worldEntityHelperContent.GetOrCreateInstanciedMeshBlock(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, PrimitiveLayerMask.Fids, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
		InstanciedMeshBlock worldFowAlphaUVTransformInstanciedMeshBlock = this.worldEntityHelperContent.GetOrCreateInstanciedMeshBlock(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, PrimitiveLayerMask.Fids, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);

		// create Fids hex for each camp district
		for(int i = 0; i < this.WorldArea.WorldPositions.Count; i++)
		{
			// position world to relative space
			Vector3 localPos = terrainPatchRenderer.GlobalPositionningService.GetAbsoluteWorldPosition2D(this.WorldArea.WorldPositions[i]);
			// Instanced positions are relative to the patch, so the patch offset is removed from
			// the absolute position.
			localPos.x -= terrainPatchRenderer.OffsetX;
			localPos.z -= terrainPatchRenderer.OffsetZ;


			// spawn Fids Hexa
			InstancingHelper.SpawnOnePrefab(terrainPatchRenderer, defaultWorldViewTechnique, defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.CityExploitationHexaData,
			                                localPos,
			                                this.WorldArea.WorldPositions[i].Row, this.WorldArea.WorldPositions[i].Column,
			                                null,
			                                PrimitiveLayerMask.Fids, ref fidsInstanciedMeshBlock,
			                                PrimitiveLayerMask.Fids, ref worldFowAlphaUVTransformInstanciedMeshBlock,
											false);
		}

		// close last Meshblock
		this.worldEntityHelperContent.CloseInstanciedMeshBlockIFN(terrainPatchRenderer);
		this.worldEntityHelperContent.Show();
	}





	/// <summary>
	/// Deal with camp swap owner.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">E.</param>
	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		EventSwapCity eventSwapCity = e.RaisedEvent as EventSwapCity;
		if (eventSwapCity != null)
		{
			// A swap of this camp's city to a different new owner recolours the
			// boundary; the ground hexes keep their look.
			if (eventSwapCity.City == this.camp.City && eventSwapCity.NewOwnerEmpireIndex != ownerEmpireIndex)
			{
				this.ownerEmpireIndex = eventSwapCity.NewOwnerEmpireIndex;

                // update camp boundary color
                WorldAreaHexagonRenderer worldAreaHexagonRenderer = this.campboundaryGameObject.GetComponent<WorldAreaHexagonRenderer>();
                // Colour is taken from the swapped city's new empire rather than from the camp.
                worldAreaHexagonRenderer.SetColor(eventSwapCity.City.Empire.Color);
            }
		}
	}


	private void Camp_DistrictCollectionChange(object sender, CollectionChangeEventArgs args)
	{
		// Ignores changes arriving before the boundary exists or after the camp is gone.
		if (this.campboundaryGameObject != null && this.camp != null)
		{
			this.RegenerateCampBoundary();
		}
	}

	/// <summary>
	/// Updates the camp boundary when camp district change
	/// </summary>
	private void RegenerateCampBoundary()
	{
		if (this.WorldArea == null)
		{
			this.WorldArea = new WorldArea();
		}
		else
		{
			// Cleared and refilled so removed districts disappear from the outline.
			this.WorldArea.WorldPositions.Clear();
		}
		
		for (int i = 0; i < camp.Districts.Count; i++)
		{
			this.WorldArea.WorldPositions.Add(camp.Districts[i].WorldPosition);
		}
		
		// Set Camp boundary renderer
		var gameViewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		WorldView worldView = gameViewService.CurrentView as WorldView;
		IGlobalPositionningService globalPositionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
		
		// Set world area and allied empire color
		WorldAreaHexagonRenderer worldAreaHexagonRenderer = this.campboundaryGameObject.GetComponent<WorldAreaHexagonRenderer>();
		// Uses the camp's own empire colour, unlike Initialize, which uses the city's empire.
		worldAreaHexagonRenderer.SetColor(camp.Empire.Color);
		worldAreaHexagonRenderer.SetWorldArea(this.WorldArea.WorldPositions, camp.WorldPosition, globalPositionningService);
	}
}
