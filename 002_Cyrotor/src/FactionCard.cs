/*
 * Selectable card showing a faction's leader portrait and title. Its toggle and double-click
 * callbacks forward the card's GuiFaction to the client by SendMessage, as OnToggleGuiFaction and
 * OnDoubleClickGuiFaction, so SetContent must run before either fires.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FactionCard : MonoBehaviour
{
  public AgeTransform AgeTransform;
  public AgeControlToggle SelectionToggle;
  public AgePrimitiveImage FactionPortrait;
  public AgePrimitiveLabel FactionTitle;
  private GameObject client;

  public GuiFaction GuiFaction { get; private set; }

  public void SetContent(GuiFaction guiFaction, GameObject client)
  {
    this.GuiFaction = guiFaction;
    this.client = client;
    this.FactionPortrait.Image = this.GuiFaction.GetImageTexture(GuiPanel.IconSize.Leader, false);
    this.FactionTitle.Text = this.GuiFaction.Title;
  }

  public void UnsetContent()
  {
    this.FactionTitle.Text = string.Empty;
    this.FactionPortrait.Image = null;
    // UnsetContent keeps the client reference; only the displayed faction is cleared.
    this.GuiFaction = null;
  }

  private void OnToggleFactionCB(GameObject obj)
  {
    this.client.SendMessage("OnToggleGuiFaction", this.GuiFaction);
  }

  private void OnDoubleClickFactionCB(GameObject obj)
  {
    this.client.SendMessage("OnDoubleClickGuiFaction", this.GuiFaction);
  }
}
