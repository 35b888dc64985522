/*
 * Draws the world's instanced meshes each frame by hooking the world renderer's PostDraw event.
 * BindServices caches the world controller and registers the service. Load then fetches the mesh
 * holders from the default view technique and subscribes, so it must follow BindServices. Unload
 * unsubscribes and drops the references. Each PostDraw clears the holders, sets a translation that
 * follows the camera across horizontally repeated copies of the world, closes them with the
 * current visibility mask and draws.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.View;
using System.Collections;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class InstancingRenderer : WorldViewTechniqueAncillary, IService, IInstancingRendererService
{

    #region Editable variables


    /// <summary>
    /// When this is set and the instancing verbose preference is on, Load copies the holder
    /// parameters onto this material.
    /// </summary>
    public Material MaterialToSeeParameters;

    /// <summary>
    /// Passed to the holders' Clear at the start of every PostDraw.
    /// </summary>
    public bool DebugForceCleanAllLine = false;

    /// <summary>
    /// Passed to the holders' Draw as its sort option.
    /// </summary>
    public bool SortPerMaterial = false;

    /// <summary>
    /// Copied from the holders after each draw.
    /// </summary>
    public int DrawCall;

    #endregion Editable variables

    public InstanciedMeshHolders InstanciedMeshHolders 
    {
        get
        {
            return instanciedMeshHolders;
        }
    }


    #region Members

    InstanciedMeshHolders instanciedMeshHolders;

    WorldController worldController;

    IVideoStateService videoStateService;

    #endregion Members

    public InstanciedMeshHolders GetInstanciedMeshHolders()
    {
        return instanciedMeshHolders;
    }

    #region IService implementation

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        if (WorldViewTechnique == null)
        {
            throw new System.InvalidOperationException("Invalid null technique.");
        }

        // Cached here because Load and Unload need it to reach the WorldRenderer.
        worldController = WorldViewTechnique.WorldController;
        serviceContainer.AddService<IInstancingRendererService>(this);
    }

    public override IEnumerator Load()
    {
        yield return base.Load();

        var defaultWorldViewTechnique = WorldViewTechnique as DefaultWorldViewTechnique;
        instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;
        
        
        if (MaterialToSeeParameters && GameManager.Preferences.GameGraphicSettings.InstancingVerbose)
        {
			instanciedMeshHolders.ApplyParametersToMaterial(MaterialToSeeParameters, "MaterialToSeeParameters");
        }

        videoStateService = Services.GetService<IVideoStateService>();
        Diagnostics.Assert(videoStateService != null);

        WorldRenderer worldRenderer = worldController.GetComponent<WorldRenderer>();
        // From here on, PostDraw runs after every world render until Unload removes it.
        worldRenderer.PostDraw += PostDraw;
    }

    public override void Unload()
    {
        base.Unload();

        WorldRenderer worldRenderer = worldController.GetComponent<WorldRenderer>();
        // Unsubscribes before worldController is cleared, because it is needed to find the
        // renderer.
        worldRenderer.PostDraw -= PostDraw;
 
        instanciedMeshHolders = null;
        worldController = null;
		videoStateService = null;
    }

    #endregion IService implementation

    #region Callbacks

    protected void PostDraw(object sender, Camera camera, bool inAScreenShotFrame)
    {
        // While the device is lost, the whole frame is skipped and the holders keep whatever the
        // last drawn frame left in them.
        if (videoStateService.DeviceLost)
        {
            return;
        }

        instanciedMeshHolders.Clear(DebugForceCleanAllLine);

        var viewService = Services.GetService<IViewService>();
        Diagnostics.Assert(viewService != null);

        var cameraService = Services.GetService<ICameraService>();
        Diagnostics.Assert(cameraService != null);

        var worldView = viewService.CurrentView as WorldView;
        Diagnostics.Assert(worldView != null);

        //Horizontal Wrapping
        if (worldView != null)
        {
            //size (X,0,Z)
            var bounds = new Vector4();
            bounds.x = worldController.WorldRectangle.width;
            bounds.y = 0;
            bounds.z = worldController.WorldRectangle.height;
            bounds.w = 0;

            var cameraPosition = cameraService.Camera.transform.position;
            var worldPosition = worldView.transform.position;
            var dx = cameraPosition.x - worldPosition.x;
            var nbperiod = dx / (bounds.x);
            // Flooring counts whole world widths from the world view to the camera and rounds
            // negatives down. With width 100 and the view at x 0, camera x 260 gives 2 and x -30
            // gives -1.
            int nbPeriodLeft = (int)System.Math.Floor(nbperiod);
            Diagnostics.Assert(nbPeriodLeft <= nbperiod);
            var boundsVector3 = new Vector3(bounds.x, 0, 0);
            var leftPerioOffset = nbPeriodLeft * boundsVector3;
            // This is the world view shifted by those widths, x 200 in the first example.
            var topLeftPerioOffset = worldView.transform.position + leftPerioOffset;

            // Wrapping
            var boundsTranslation = Matrix4x4.TRS(topLeftPerioOffset, Quaternion.identity, Vector3.one);

            // is even = no GE
            var yesWrapping = System.Math.Abs(nbPeriodLeft % 2);

            //Calcul Du frustum X is Up/Z is Right
            var cameraFrustumTopLeftCorner = topLeftPerioOffset + boundsVector3;
            var cameraFrustumBottomLeftCorner = topLeftPerioOffset - boundsVector3;

            // GE 
            var cameraFrustumTopLeftCornerGE = cameraFrustumTopLeftCorner + .5f * boundsVector3;
            var cameraFrustumBottomLeftCornerGE = cameraFrustumBottomLeftCorner + .5f * boundsVector3;

            var cameraPickGEscenarioDistanceX = System.Math.Abs((cameraFrustumTopLeftCornerGE - cameraPosition).x);
            var cameraPickGEDistanceX = System.Math.Abs((cameraFrustumBottomLeftCornerGE - cameraPosition).x);

            // Chooses the neighbour copy whose centre is nearer the camera in x. For camera 260
            // the centres are 350 and 150, at distances 90 and 110, so the copy at 300 is used
            // with offset +100. A tie picks the lower copy.
            var posGE = cameraPickGEscenarioDistanceX < cameraPickGEDistanceX ? cameraFrustumTopLeftCorner : cameraFrustumBottomLeftCorner;
            var boundsGETranslation = Matrix4x4.TRS(posGE, Quaternion.identity, Vector3.one);

            var offset = cameraPickGEscenarioDistanceX < cameraPickGEDistanceX ? boundsVector3 : -boundsVector3;

            // Math.Abs is needed because C# % keeps the dividend's sign, making -1 % 2 equal -1.
            // Any odd count, even a negative one, takes the second branch.
            if (yesWrapping == 0)
            {
                // For an even count, this uses the translation to topLeftPerioOffset and the
                // nearer-copy offset, such as 200 and +100 for camera 260.
                instanciedMeshHolders.SetMatrixAndOffset(boundsTranslation, offset);
            }
            else
            {
                // For an odd count, the matrix moves to the neighbour copy and the offset flips
                // sign. Camera 360 gives count 3, neighbour 400 and offset -100.
                instanciedMeshHolders.SetMatrixAndOffset(boundsGETranslation, -offset);
            }

        }

		// All bits are set, so nothing is masked out when there is no world view or view
		// technique.
		ulong visibilityMask = ulong.MaxValue;
		
		if(worldView != null && worldView.CurrentWorldViewTechnique!=null)
		{
			var visibilityRenderer = worldView.CurrentWorldViewTechnique.GetService<IVisibilityRendererService> ();	
			visibilityMask = visibilityRenderer.GetLayerMaskWithCurrentPlayerView();
		}
		
        instanciedMeshHolders.Close(visibilityMask);

        Camera drawCamera = camera;

        if (inAScreenShotFrame)
        {
            drawCamera = null;// nothing as it's always a custom camera which renders in its own function with its own specific culling mask when capturing screen-shots.
        }

        instanciedMeshHolders.Draw(drawCamera, SortPerMaterial);

        DrawCall = instanciedMeshHolders.DrawCall;
    }

  
    protected override void Releasing()
    {
        base.Releasing();
    }

    #endregion Callbacks
}
