/*
 * Base for the map resume panels: a header title with an optional effect list drawn by a
 * GuiEffectMapper. Subclasses fill HeaderTitle and the effects in their own OnShow, then call this
 * OnShow, which sizes and shows the panel from that state. An empty header hides the whole panel.
 * The DisplayModifiers flag, read from the feature's XML description, decides whether the effect
 * title, list and background are shown and counted in the height.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;
using System;
using System.Collections;
using System.Xml;
using UnityEngine;

public class PanelFeatureResume : GuiPanelFeature
{
    public AgePrimitiveLabel HeaderTitle;
    public AgePrimitiveLabel EffectTitle;
    public GuiEffectMapper EffectMapper;
    public AgeTransform EffectBackground;
    protected IGuiSimulationParser simulationEffectParser;

    public bool DisplayModifiers { get; protected set; }

    protected virtual bool IsFeatureVisible
    {
        get { return !string.IsNullOrEmpty(HeaderTitle.Text); }
    }

    protected override void DeserializeFeatureDescription(XmlElement featureDescription)
    {
        base.DeserializeFeatureDescription(featureDescription);
        // Only an element named DisplayModifiers sets the flag; a missing or unparsable Value
        // attribute leaves the current value unchanged.
        if (featureDescription.Name == "DisplayModifiers")
        {
            var value = featureDescription.GetAttribute("Value");
            Boolean result = false;
            if (!string.IsNullOrEmpty(value) && Boolean.TryParse(value, out result))
            {
                DisplayModifiers = result;
            }
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        EffectMapper.Initialize(base.GuiService, true);
        this.simulationEffectParser = new SimulationEffectParser();
        // When the GUI service is an IGuiService, its shared parser is used; otherwise a new
        // parser is bound to this panel's GUI service.
        if (this.GuiService is IGuiService)
        {
            this.simulationEffectParser = this.GuiService.GuiSimulationParser;
        }
        else
        {
            var parser = new SimulationEffectParser();
            parser.GuiService = base.GuiService;
            this.simulationEffectParser = parser;
        }
        this.Enable();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // Height is fixed before the base OnShow runs. It is the list's vertical offsets, plus its
        // margins and height when modifiers are displayed, or zero when the title is empty.
        base.AgeTransform.Height = 0f;
        if (IsFeatureVisible)
        {
            base.AgeTransform.Height = EffectMapper.EffectsList.PixelOffsetTop + EffectMapper.EffectsList.PixelOffsetBottom;
            if (DisplayModifiers)
            {
                base.AgeTransform.Height += EffectMapper.EffectsList.PixelMarginTop + EffectMapper.EffectsList.Height + EffectMapper.EffectsList.PixelMarginBottom;
            }
        }
        yield return base.OnShow(parameters);
        if (IsFeatureVisible)
        {
            base.AgeTransform.Visible = true;
            if (DisplayModifiers)
            {
                EffectTitle.AgeTransform.Visible = true;
                EffectMapper.EffectsList.Visible = true;
                EffectBackground.Visible = true;
            }
            else
            {
                EffectTitle.AgeTransform.Visible = false;
                EffectMapper.EffectsList.Visible = false;
                EffectBackground.Visible = false;
            }
        }
        else
        {
            base.AgeTransform.Visible = false;
        }
    }
}
