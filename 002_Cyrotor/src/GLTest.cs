/*
 * Draws a grid of small textured squares in screen pixels after the camera renders, as a test of
 * immediate-mode GL drawing with two texture coordinate sets.
 */
using UnityEngine;

public class GLTest : MonoBehaviour
{
    public Material Material;
    public int NumWidth = 50;
    public int NumHeight = 50;

    void OnPostRender()
    {
        Rect screenRect = Rect.MinMaxRect(0, 0, Screen.width, Screen.height);
        GL.PushMatrix();
        // Coordinates are in pixels with the origin at the bottom left, and PushMatrix and
        // PopMatrix keep this setting from reaching later rendering.
        GL.LoadPixelMatrix(0, Screen.width, 0, Screen.height);
        // Each column gets one GL.QUADS batch of NumHeight squares, each 20 by 20 pixels. With a
        // 1000-pixel-wide screen and NumWidth 50, w steps by 20, so the columns touch exactly.
        for (int i = 0; i < NumWidth; i++)
        {
            GL.Viewport(screenRect);
            Material.SetPass(0);
            GL.Begin(GL.QUADS);
            for (int j = 0; j < NumHeight; j++)
            {
                float w = ((float)Screen.width * i) / NumWidth;
                float h = ((float)Screen.height * j) / NumHeight;
                // Set 0 maps the cell's share of the grid, while set 1 uses a fixed inset from 0.2
                // to 0.8 on both axes.
                GL.MultiTexCoord2(0, (float)i / NumWidth, (float)j / NumHeight);
                GL.MultiTexCoord2(1, 0.2f, 0.2f);
                GL.Vertex3(w, h, 0f);

                GL.MultiTexCoord2(0, (float)i / NumWidth, (float)(j + 1) / NumHeight);
                GL.MultiTexCoord2(1, 0.2f, 0.8f);
                GL.Vertex3(w, h + 20.0f, 0f);

                GL.MultiTexCoord2(0, (float)(i + 1) / NumWidth, (float)(j + 1) / NumHeight);
                GL.MultiTexCoord2(1, 0.8f, 0.8f);
                GL.Vertex3(w + 20.0f, h + 20.0f, 0f);

                GL.MultiTexCoord2(0, (float)(i + 1) / NumWidth, (float)j / NumHeight);
                GL.MultiTexCoord2(1, 0.8f, 0.2f);
                GL.Vertex3(w + 20.0f, h, 0f);
            }
            GL.End();
        }
        GL.PopMatrix();
    }
}
