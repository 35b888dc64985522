/*
 * Fills one constructible entry of a tooltip. Initialize must run first: it stores the GUI service
 * and effect parser that Show relies on, and prepares the effect mapper; without them, Show skips
 * the title lookup and the effect parsing. Show keeps the data, takes the title and small icon
 * from the constructible's GUI element (or its bare name), parses its effects into the list, loads
 * them into the mapper and resizes the entry.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

/// <summary>
/// One constructible of a technology's tooltip (PanelFeatureMultipleConstructibles): its icon, its
/// title and its effects (its descriptors as the effect parser reads them). Its height follows its
/// effects.
/// </summary>
public class MultipleConstructibleItem : MonoBehaviour
{
	public AgePrimitiveImage ConstructibleImage;

	public AgePrimitiveLabel ConstructibleTitle;

	public GuiEffectMapper EffectMapper;

	private Cyrotor.Unity.Gui.IGuiService guiService;

	private IGuiSimulationParser simulationEffectParser;

	private readonly List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public ConstructibleTooltipData TooltipData { get; private set; }

	/// <summary>
	/// The effects shown (as last shown).
	/// </summary>
	public IList<EffectDescription> EffectDescriptions
	{
		get
		{
			// A read-only view over the same list, so it changes whenever Show runs again.
			return this.effectDescriptions.AsReadOnly();
		}
	}

	public void Initialize(Cyrotor.Unity.Gui.IGuiService guiService, IGuiSimulationParser simulationEffectParser)
	{
		this.guiService = guiService;
		this.simulationEffectParser = simulationEffectParser;
		if (this.EffectMapper != null)
		{
			this.EffectMapper.Initialize(guiService, true);
		}
	}

	public void Show(ConstructibleTooltipData tooltipData)
	{
		this.TooltipData = tooltipData;
		// Cleared before the null checks, so showing no constructible leaves no stale effects,
		// while the title, image and height stay as they were.
		this.effectDescriptions.Clear();
		ConstructibleElement constructible = (tooltipData != null) ? tooltipData.Constructible : null;
		if (constructible == null)
		{
			return;
		}
		GuiElement guiElement;
		if (this.guiService != null && this.guiService.GuiPanelHelper != null && this.guiService.GuiPanelHelper.TryGetGuiElement(constructible.Name, out guiElement))
		{
			if (this.ConstructibleTitle != null)
			{
				this.ConstructibleTitle.Text = guiElement.Title;
			}
			Texture2D image;
			// The image is replaced only when the icon is found; otherwise the previous image
			// stays.
			if (this.ConstructibleImage != null && this.guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.ConstructibleImage.Image = image;
			}
		}
		else if (this.ConstructibleTitle != null)
		{
			this.ConstructibleTitle.Text = constructible.Name;
		}
		if (this.simulationEffectParser != null)
		{
			this.simulationEffectParser.ParseSimulationDescriptor(tooltipData, this.effectDescriptions, null, false, false);
		}
		if (this.EffectMapper != null)
		{
			this.EffectMapper.LoadEffects(this.effectDescriptions, true);
			if (this.AgeTransform != null)
			{
				// For example, margins of 4 and 6 around a list 120 high give 130.
				this.AgeTransform.Height = this.EffectMapper.EffectsList.PixelMarginTop + this.EffectMapper.EffectsList.Height + this.EffectMapper.EffectsList.PixelMarginBottom;
			}
		}
	}
}
