/*
 * Sorted report line holding warning and error textures plus an image and a label for display.
 */
using Cyrotor.Extensions;
using Cyrotor.Graphics.Text;
using UnityEngine;

public class WorldGeneratorReportLine : SortedLine
{
    public Texture2D WarningTexture;
    public Texture2D ErrorTexture;
    public AgePrimitiveImage Image;
    public AgePrimitiveLabel Label;
}
