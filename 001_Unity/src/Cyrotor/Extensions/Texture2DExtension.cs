namespace Cyrotor.Extensions
{
	using UnityEngine;

	/// <summary>
	/// Extensions of the engine's textures.
	/// </summary>
	public static class Texture2DExtension
	{
		/// <summary>
		/// Fills the whole texture with the colour and applies it (used as a plain background).
		/// </summary>
		public static void SetColor(this Texture2D texture, Color color)
		{
			if (texture == null)
			{
				return;
			}

			Color[] colors = new Color[texture.width * texture.height];
			for (int index = 0; index < colors.Length; index++)
			{
				colors[index] = color;
			}

			texture.SetPixels(colors);
			texture.Apply();
		}
	}
}
