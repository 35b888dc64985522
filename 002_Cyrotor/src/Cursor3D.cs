/*
 * Shows a red one-unit square under the world tile that the world cursor highlights. Start builds
 * the square as a separate object beside this one. LateUpdate then does one stage per frame: it
 * first finds the WorldController of the current WorldView, on a later frame it gets the position
 * service of that view's current technique, and only once it holds both does it move the square to
 * the highlighted tile or hide it.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public class Cursor3D : Cyrotor.Unity.Framework.Behaviour
{

    private GameObject selection;
    private IGlobalPositionningService positionService;
    private WorldController worldController;

    public void LateUpdate()
    {
        // Each lookup is retried every frame until the current view is a WorldView, and the
        // else-if chain means the position service is looked up no earlier than the frame after
        // the controller is found.
        if (this.worldController == null)
        {
            var viewService = Services.GetService<IViewService>();
            var worldView = viewService.CurrentView as WorldView;
            if (worldView != null)
            {
                this.worldController = worldView.GetComponent<WorldController>();
            }
        }
        else if (this.positionService == null)
        {
            var viewService = Services.GetService<IViewService>();
            var worldView = viewService.CurrentView as WorldView;
            if (worldView != null && worldView.CurrentWorldViewTechnique != null)
            {
                this.positionService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
            }
        }
        else
        {
            // Align the selection with the highlighted world position.
            if (WorldCursor.HighlightedWorldPosition.Row >= 0
                && WorldCursor.HighlightedWorldPosition.Row < this.worldController.WorldMapHeight
                && WorldCursor.HighlightedWorldPosition.Column >= 0
                && WorldCursor.HighlightedWorldPosition.Column < this.worldController.WorldMapWidth)
            {
                // The bounds are half-open: on a map 10 columns wide, columns 0 to 9 show the
                // square, while column 10 or -1 hides it.
                selection.transform.position = this.positionService.Get3DPosition(WorldCursor.HighlightedWorldPosition);
                selection.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                // Hiding only disables the renderer, so the square keeps its last position.
                selection.GetComponent<Renderer>().enabled = false;
            }
        }
    }

    protected override IEnumerator Start()
    {
        yield return this.StartCoroutine(base.Start());

        this.selection = new GameObject("World Selection");
        // Parented to this object's parent, so the square is a sibling of the cursor and does not
        // follow the cursor's own transform.
        this.selection.transform.parent = this.transform.parent;
        this.selection.transform.position = Vector3.zero;
        var meshRenderer = this.selection.AddComponent<MeshRenderer>();
        meshRenderer.material = new Material(Shader.Find("Diffuse"));
        meshRenderer.material.color = Color.red;
        var meshFilter = this.selection.AddComponent<MeshFilter>();
        // Half the side length: corners at plus or minus 0.5 on X and Z form a 1 by 1 square in
        // the local Y = 0 plane.
        var size = 0.5f;
        var planeVertices = new Vector3[]
            {
                new Vector3(-size, 0, size),
                new Vector3(size, 0, size),
                new Vector3(size, 0, -size),
                new Vector3(-size, 0, -size)
            };
        // The triangles 0-1-2 and 0-2-3 split the square along a diagonal, and both wind clockwise
        // seen from above, which Unity treats as the front face, so the square faces up.
        var indices = new int[]
            {
                0, 1, 2, 0, 2, 3
            };
        // Each UV belongs to the vertex at the same index, which stretches the whole texture over
        // the square.
        var uvs = new Vector2[]
            {
                new Vector2(0, 1),
                new Vector2(1, 1),
                new Vector2(1, 0),
                new Vector2(0, 0)
            };
        meshFilter.mesh.vertices = planeVertices;
        meshFilter.mesh.triangles = indices;
        meshFilter.mesh.uv = uvs;
        meshFilter.mesh.RecalculateNormals();
    }
}
