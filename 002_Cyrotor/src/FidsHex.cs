/*
 * Draws a hex with one value slot per property in the static PropertyNames, each value clamped to
 * 0–9 and rounded, plus a hex background in city or outdoor style. PropertyNames and
 * PropertyColors are shared by every instance and must be filled in matching order before any
 * Refresh. ValueBackgrounds and ValueLabels need at least as many entries as PropertyNames.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class FidsHex : AgePrimitive
{
  public static List<StaticString> PropertyNames;
  public static Color[] PropertyColors;
  public AgeTransform[] ValueBackgrounds;
  public AgePrimitiveLabel[] ValueLabels;
  public AgePrimitiveImage HexImage;
  public Texture2D FidsHexTexture;
  public Texture2D FidsHexLightTexture;
  public Color OutdoorColor;
  public Color CityColor;

  public void Refresh(SimulationObject source, bool lightHex)
  {
    if (source != null)
    {
      for (int index = 0; index < FidsHex.PropertyNames.Count; ++index)
      {
        // E.g. 3.6 rounds to 4, 12 clamps to 9 and -1 to 0; the background alpha is set to that
        // integer, so a zero value hides its background.
        int roundedValue = Mathf.RoundToInt(Mathf.Clamp(source.GetPropertyValue(FidsHex.PropertyNames[index]), 0.0f, 9f));
        this.ValueBackgrounds[index].Alpha = roundedValue;
        this.ValueLabels[index].Text = roundedValue.ToString();
        this.ValueLabels[index].TintColor = FidsHex.PropertyColors[index];
      }
      // Background slots beyond the property count are hidden.
      for (int index = FidsHex.PropertyNames.Count; index < this.ValueBackgrounds.Length; ++index)
        this.ValueBackgrounds[index].Alpha = 0.0f;
      // A light hex uses the light texture with OutdoorColor; otherwise the standard texture with
      // CityColor.
      this.HexImage.Image = !lightHex ? this.FidsHexTexture : this.FidsHexLightTexture;
      this.HexImage.TintColor = !lightHex ? this.CityColor : this.OutdoorColor;
    }
    else
    {
      // A null source clears every value but leaves the hex image as it was.
      for (int index = 0; index < FidsHex.PropertyNames.Count; ++index)
      {
        this.ValueBackgrounds[index].Alpha = 0.0f;
        this.ValueLabels[index].Text = string.Empty;
        this.ValueLabels[index].TintColor = Color.clear;
      }
      for (int index = FidsHex.PropertyNames.Count; index < this.ValueBackgrounds.Length; ++index)
        this.ValueBackgrounds[index].Alpha = 0.0f;
    }
  }
}
