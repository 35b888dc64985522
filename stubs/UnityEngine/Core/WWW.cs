// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.WWW, here for the
// files it reads (file:// addresses, read at once); other addresses fail with an error, as no download is made.
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private Texture2D loadedTexture;

		public WWW(string url)
		{
			this.url = url;
			try
			{
				Uri uri = new Uri(url);
				if (!uri.IsFile)
				{
					this.error = "Cannot connect to destination host";
				}
				else
				{
					this.bytes = File.ReadAllBytes(uri.LocalPath);
				}
			}
			catch (Exception exception)
			{
				this.error = exception.Message;
			}

			this.isDone = true;
		}

		public string url { get; private set; }

		public bool isDone { get; private set; }

		public float progress
		{
			get { return 1f; }
		}

		public string error { get; private set; }

		public byte[] bytes { get; private set; }

		public string text
		{
			get { return this.bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(this.bytes); }
		}

		/// <summary>The image read, as a texture (PNG images are decoded here); null if nothing was read or it is no such image.</summary>
		public Texture2D texture
		{
			get
			{
				if (this.loadedTexture == null && this.bytes != null)
				{
					Texture2D texture = new Texture2D(2, 2);
					if (texture.LoadImage(this.bytes))
					{
						this.loadedTexture = texture;
					}
				}

				return this.loadedTexture;
			}
		}

		public void Dispose()
		{
			this.bytes = null;
		}
	}
}
