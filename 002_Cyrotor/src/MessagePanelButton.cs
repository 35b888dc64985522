/*
 * Immutable label text and image for one message panel button; each constructor sets the part it
 * is given and blanks the other.
 */
using UnityEngine;

public struct MessagePanelButton
{
    public MessagePanelButton (string text) : this()
    {
        this.Image = null;
        this.Text = text;
    }

    public MessagePanelButton (string text, Texture2D image) : this()
    {
        this.Text = text;
        this.Image = image;
    }

    public MessagePanelButton (Texture2D image) : this()
    {
        this.Image = image;
        this.Text = string.Empty;
    }

    public Texture2D Image { get; private set; }

    public string Text { get; private set; }
}
