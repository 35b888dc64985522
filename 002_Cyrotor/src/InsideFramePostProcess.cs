/*
 * Draws a material over the game camera's view on a quad placed just in front of the camera,
 * instead of blitting the image. Load builds a unit quad at z=1, taking the mesh from the object
 * pool when one exists, and caches the camera and the video settings service. Unload returns the
 * mesh by the same route. Each Update draws the quad while it is loaded, has a material and meets
 * both minimum quality levels. The quad is scaled so it exactly fills the view frustum at its
 * distance.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class InsideFramePostProcess : WorldViewTechniqueAncillary
{
    [SerializeField]
    private Material material;

    [SerializeField]
    private int minPostProcessQualityToDraw = 1;

    [SerializeField]
    private int minQualityToDraw;

    private Mesh mesh;

    private Camera gameCamera;

    private bool loaded;

    private IAdvancedVideoSettingsService advancedVideoSettingsService;

    public override IEnumerator Load()
    {
        yield return base.Load();
        Diagnostics.Log("InsideFramePostProcess.Load");
        Vector3[] vertices = new Vector3[4];
        Vector2[] meshuvs = new Vector2[4];
        int[] triangles = new int[6]
        {
            0,
            2,
            1,
            1,
            2,
            3
        };
        // Corner i gets x from i % 2 and y from i / 2: 0→(-1,-1), 1→(1,-1), 2→(-1,1), 3→(1,1),
        // with UVs on the same corners from 0 to 1.
        for (int i = 0; i < vertices.Length; i++)
        {
            float cornerX = i % 2;
            float cornerY = i / 2;
            vertices[i] = new Vector3((2f * cornerX) - 1f, (2f * cornerY) - 1f, 1f);
            meshuvs[i] = new Vector2(cornerX, cornerY);
        }
        if (UnityGraphicObjectPool.Singleton == null)
        {
            this.mesh = new Mesh();
        }
        else
        {
            this.mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.Debug);
        }
        this.mesh.vertices = vertices;
        this.mesh.uv = meshuvs;
        this.mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
        // Large bounds keep bounds-based culling from dropping the quad once the draw matrix moves
        // and scales it.
        this.mesh.bounds = new Bounds(Vector3.zero, new Vector3(1000f, 1000f, 1000f));
        ICameraService cameraService = Services.GetService<ICameraService>();
        Diagnostics.Assert(cameraService != null);
        Diagnostics.Assert(cameraService.Camera != null);
        this.gameCamera = cameraService.Camera;
        this.advancedVideoSettingsService = Services.GetService<IAdvancedVideoSettingsService>();
        this.loaded = true;
    }

    public override void Unload()
    {
        Diagnostics.Log("InsideFramePostProcess.Unload");
        // This must match Load: a pooled mesh goes back to the pool, and a mesh built here is
        // destroyed.
        if (UnityGraphicObjectPool.Singleton == null)
        {
            UnityEngine.Object.Destroy(this.mesh);
        }
        else
        {
            UnityGraphicObjectPool.Singleton.Release(this.mesh, PrimitiveLayerMask.Debug);
        }
        this.mesh = null;
        this.gameCamera = null;
        this.loaded = false;
        base.Unload();
    }

    public void Update()
    {
        // The loaded flag guards the camera and service references, which are only set by Load.
        if (this.loaded && (this.material != null) && (QualitySettings.GetQualityLevel() >= this.minQualityToDraw) && (this.advancedVideoSettingsService.PostProcessingQualityLevelIndex >= this.minPostProcessQualityToDraw))
        {
            float aspect = this.gameCamera.aspect;
            // Placing the quad one unit beyond the near plane keeps it from being clipped.
            float quadDistance = this.gameCamera.nearClipPlane + 1f;
            // tan of half the vertical field of view, converted from degrees; at 60° this is about
            // 0.577.
            float tanHalfFieldOfView = (float)System.Math.Tan(((System.Math.PI * this.gameCamera.fieldOfView) * 0.5) / 180.0);
            float halfWidthRatio = tanHalfFieldOfView * aspect;
            // Worked example: with near 0.3, fov 60 and aspect 16/9, the distance is 1.3 and the
            // half extents are about 0.75 up and 1.33 across, so the quad's ±1 corners land on the
            // frustum edges.
            Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(halfWidthRatio * quadDistance, tanHalfFieldOfView * quadDistance, 1f * quadDistance));
            // The camera's local-to-world matrix puts the quad in front of the camera, along its
            // forward axis. Passing gameCamera limits drawing to that camera, and the final
            // arguments turn off shadow casting and receiving.
            Graphics.DrawMesh(this.mesh, this.gameCamera.transform.localToWorldMatrix * matrix, this.material, 0, this.gameCamera, 0, null, false, false);
        }
    }
}
