/*
 * Pairs a render texture with a disabled orthographic camera aimed at it, and guards both with a
 * one-owner lock. The caller passes any object as instigator: Lock binds the texture as render
 * target, the holder may read it back into a Texture2D or publish it as a global shader texture,
 * and Unlock frees it and resets the render target. Callers that don't hold the lock get null or
 * no effect.
 */
using System;
using Cyrotor;
using UnityEngine;

public class RenderToTextureProxy
{
	public int Height { get; private set; }

	public int Width { get; private set; }

	public RenderTexture RenderTexture
	{
		get
		{
			return this.renderTexture;
		}
	}

	/// <summary>
	/// Sizes must be positive or ArgumentException is thrown. A 16-bit depth buffer is requested.
	/// </summary>
	public RenderToTextureProxy(int width, int height, RenderTextureFormat format = RenderTextureFormat.ARGB32, TextureWrapMode textureWrapMode = TextureWrapMode.Clamp)
	{
		if (width <= 0f)
		{
			throw new ArgumentException("width");
		}
		if (height <= 0f)
		{
			throw new ArgumentException("height");
		}
		this.Height = height;
		this.Width = width;
		this.renderTexture = new RenderTexture(this.Width, this.Height, 16);
		// Format, mipmaps and wrap are set before Create allocates the texture.
		this.renderTexture.format = format;
		this.renderTexture.useMipMap = false;
		this.renderTexture.wrapMode = textureWrapMode;
		bool created = this.renderTexture.Create();
		// A failed Create is only logged, so the proxy is still built around an unallocated
		// texture.
		if (!created)
		{
			Diagnostics.LogError("Failed to create a new render texture (size: {0}x{1}, format: {2}).", new object[]
			{
				this.Width,
				this.Height,
				this.renderTexture.format.ToString()
			});
		}
		// The camera's object starts inactive and the camera disabled, so it draws only if
		// something renders it explicitly, clearing to magenta.
		this.renderObject = new GameObject("RenderToTextureWrapper.RenderCamera");
		this.renderObject.SetActive(false);
		this.renderCamera = this.renderObject.AddComponent<Camera>();
		this.renderCamera.aspect = 1f;
		this.renderCamera.backgroundColor = Color.magenta;
		this.renderCamera.clearFlags = CameraClearFlags.Color;
		this.renderCamera.depth = -10.1f;
		this.renderCamera.enabled = false;
		this.renderCamera.orthographic = true;
		this.renderCamera.projectionMatrix = Matrix4x4.identity;
		this.renderCamera.targetTexture = this.renderTexture;
	}

	public bool Lock(object instigator, bool clear = true)
	{
		// Any existing holder blocks locking, even the same instigator locking twice.
		if (this.instigator != null)
		{
			return false;
		}
		this.instigator = instigator;
		Graphics.SetRenderTarget(this.renderTexture);
		return true;
	}

	public Texture2D GetCurrentRenderTexture(object instigator, TextureFormat format, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool useMipmaps = true, bool compress = true)
	{
		Texture2D texture = null;
		if (instigator == this.instigator)
		{
			// ReadPixels copies from the active render texture, which is left set afterwards.
			RenderTexture.active = this.renderTexture;
			texture = new Texture2D(this.Width, this.Height, format, useMipmaps);
			texture.wrapMode = wrapMode;
			texture.ReadPixels(new Rect(0f, 0f, this.Width, this.Height), 0, 0, false);
			texture.Apply(false, false);
			if (compress)
			{
				texture.Compress(true);
			}
		}
		return texture;
	}

	public void SendRenderTextureToShader(object instigator, string textureName)
	{
		if (instigator == this.instigator && this.renderTexture != null)
		{
			Shader.SetGlobalTexture(textureName, this.renderTexture);
		}
	}

	public void Unlock(object instigator, out Texture2D texture, TextureFormat format, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool useMipmaps = true, bool compress = true)
	{
		texture = null;
		// Does nothing when unlocked. A non-owner gets a null texture from
		// GetCurrentRenderTexture, but the lock is still released.
		if (this.instigator != null)
		{
			global::Cyrotor.Diagnostics.Assert(instigator == this.instigator);
			texture = this.GetCurrentRenderTexture(instigator, format, wrapMode, useMipmaps, compress);
			this.instigator = null;
			Graphics.SetRenderTarget(null);
		}
	}

	public void Unlock(object instigator)
	{
		if (this.instigator != null)
		{
			global::Cyrotor.Diagnostics.Assert(instigator == this.instigator);
			this.instigator = null;
			Graphics.SetRenderTarget(null);
		}
	}

	private GameObject renderObject;

	private Camera renderCamera;

	private RenderTexture renderTexture;

	/// <summary>
	/// Null means unlocked; instigators are compared by reference.
	/// </summary>
	private object instigator;
}
