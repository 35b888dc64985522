/*
 * Builds the description panel for one faction: title, two portraits, a scrollable table of
 * visible traits and a long description. Bind wraps the faction in a GuiFaction, filters and sorts
 * its traits once, and creates the row-setup delegate. RefreshContent draws from that state, so
 * Bind must precede it, and Unbind removes the delegate the trait table needs. For a random
 * faction shown outside a running game, the trait table stays hidden unless Bind was asked to
 * reveal it.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FactionGuiDescription : MonoBehaviour
{
  public AgePrimitiveImage FactionLargePortrait;
  public AgePrimitiveImage FactionSmallPortrait;
  public AgePrimitiveLabel FactionTitle;
  public AgeControlScrollView FactionTraitsScrollview;
  public AgeTransform FactionTraitsTable;
  public Transform FactionTraitPrefab;
  public AgeControlScrollView DescriptionScrollview;
  public AgePrimitiveLabel DescriptionLabel;
  private List<GuiFactionTrait> guiFactionTraits;
  private bool revealIfRandom;
  private AgeTransform.RefreshTableItem<GuiFactionTrait> setupGuiFactionTraitDelegate;

  public Faction Faction { get; private set; }

  public GuiFaction GuiFaction { get; private set; }

  /// <summary>
  /// True only while a game service exists and holds a game; the setter ignores its value.
  /// </summary>
  public bool InGame
  {
    get
    {
      IGameService service = Services.GetService<IGameService>();
      if (service != null && service.Game != null)
        return true;
      return false;
    }
    private set
    {
    }
  }

  public void Bind(Faction faction, bool revealIfRandom = false)
  {
    // Binding a new faction unbinds the previous one first.
    if (this.Faction != null)
      this.Unbind();
    this.Faction = faction;
    this.GuiFaction = new GuiFaction(faction);
    this.revealIfRandom = revealIfRandom;
    if (this.guiFactionTraits == null)
      this.guiFactionTraits = new List<GuiFactionTrait>();
    // Hidden and affinity-related traits are dropped, and the list is rebuilt on each Bind and
    // sorted by GuiFactionTrait's own ordering.
    this.guiFactionTraits = Faction.EnumerableTraits(this.Faction).Where<FactionTrait>(trait => !trait.IsHidden && !trait.IsAffinityRelated).Select<FactionTrait, GuiFactionTrait>(trait => new GuiFactionTrait(trait)).ToList<GuiFactionTrait>();
    this.guiFactionTraits.Sort();
    this.setupGuiFactionTraitDelegate = new AgeTransform.RefreshTableItem<GuiFactionTrait>(this.SetupGuiFactionTrait);
  }

  public void Unbind()
  {
    if (this.Faction != null)
    {
      this.GuiFaction = null;
      this.Faction = null;
    }
    this.setupGuiFactionTraitDelegate = null;
  }

  public void RefreshContent()
  {
    this.FactionTitle.Text = this.GuiFaction.Title;
    if (this.FactionTitle.AgeTransform.AgeTooltip != null)
      this.FactionTitle.AgeTransform.AgeTooltip.Content = this.GuiFaction.Description;
    if (this.FactionSmallPortrait != null)
      this.FactionSmallPortrait.Image = this.GuiFaction.GetImageTexture(GuiPanel.IconSize.Leader, false);
    if (this.FactionLargePortrait != null)
      this.FactionLargePortrait.Image = this.GuiFaction.GetImageTexture(GuiPanel.IconSize.Mood, false);
    // Random factions keep their traits secret before a game starts unless revealIfRandom was set.
    if (this.Faction.IsRandom && !this.InGame && !this.revealIfRandom)
    {
      // The table is collapsed to zero height and the scroll view recomputed so no empty space
      // remains.
      this.FactionTraitsTable.Height = 0.0f;
      this.FactionTraitsTable.Visible = false;
      this.FactionTraitsScrollview.OnPositionRecomputed();
    }
    else
    {
      this.FactionTraitsTable.Visible = true;
      // Height is reset to zero so ArrangeChildren sizes the table from the new rows;
      // ReserveChildren provides enough "Item" instances of the prefab, and each one is filled by
      // SetupGuiFactionTrait.
      this.FactionTraitsTable.Height = 0.0f;
      this.FactionTraitsTable.ReserveChildren(this.guiFactionTraits.Count, this.FactionTraitPrefab, "Item");
      this.FactionTraitsTable.RefreshChildrenIList<GuiFactionTrait>(this.guiFactionTraits, this.setupGuiFactionTraitDelegate);
      this.FactionTraitsTable.ArrangeChildren();
      this.FactionTraitsScrollview.OnPositionRecomputed();
    }
    if (!(this.DescriptionScrollview != null) || !(this.DescriptionLabel != null))
      return;
    // The label height is zeroed before ForceText so it resizes to the new text, then the scroll
    // view returns to the top.
    this.DescriptionLabel.AgeTransform.Height = 0.0f;
    this.DescriptionLabel.ForceText(this.GuiFaction.Description);
    this.DescriptionScrollview.ResetUp();
  }

  /// <summary>
  /// Called once per trait row by the table: it sets the icon-and-title text and builds the tooltip
  /// for the bound faction's affinity.
  /// </summary>
  private void SetupGuiFactionTrait(AgeTransform tableItem, GuiFactionTrait guiFactionTrait, int index)
  {
    AgePrimitiveLabel component = tableItem.GetComponent<AgePrimitiveLabel>();
    if (component != null)
      component.Text = guiFactionTrait.IconAndTitle;
    if (!(tableItem.AgeTooltip != null))
      return;
    guiFactionTrait.GenerateTooltip(tableItem.AgeTooltip, (StaticString) this.Faction.Affinity);
  }
}
