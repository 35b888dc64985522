/*
 * Fades the renderers under this object in, or out when FadeOut is set, by scaling each material's
 * _Opacity over Duration seconds, then destroys the component. Materials without _Opacity get a
 * replacement shader named after their own shader plus Suffix, or ReplacementShaderName as a
 * fallback, and after a fade-in the original shaders are restored. Start launches FadeIn as a
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldPawnFadeIn : MonoBehaviour
{
	public float Duration = 4f;

	public string Suffix = " (Alpha)";

	public string ReplacementShaderName;

	public bool FadeOut;

	protected virtual void Start()
	{
		base.StartCoroutine(this.FadeIn());
	}

	private IEnumerator FadeIn()
	{
		Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
		if (renderers != null)
		{
			List<KeyValuePair<Material, float>> materials = new List<KeyValuePair<Material, float>>();
			List<KeyValuePair<Material, Shader>> replacements = new List<KeyValuePair<Material, Shader>>();
			for (int r = 0; r < renderers.Length; r++)
			{
				Renderer renderer = renderers[r];
				for (int m = 0; m < renderer.materials.Length; m++)
				{
					// Renderer.materials yields per-renderer material instances, so opacity
					// changes leave shared materials untouched; a material that already has
					// _Opacity keeps its current value as the full-opacity target.
					if (renderer.materials[m].HasProperty("_Opacity"))
					{
						float opacity = renderer.materials[m].GetFloat("_Opacity");
						materials.Add(new KeyValuePair<Material, float>(renderer.materials[m], opacity));
					}
					else
					{
						// With the default Suffix, a shader named "Foo" is looked up as "Foo
						// (Alpha)".
						string replacementShaderName = renderer.materials[m].shader.name + this.Suffix;
						Shader replacementShader = Shader.Find(replacementShaderName);
						if (replacementShader == null && !string.IsNullOrEmpty(this.ReplacementShaderName))
						{
							replacementShader = Shader.Find(this.ReplacementShaderName);
						}
						if (replacementShader != null)
						{
							Material replacementMaterial = new Material(replacementShader);
							if (replacementMaterial.HasProperty("_Opacity"))
							{
								// The full-opacity target comes from the replacement shader's
								// default, since the original material had no such property; the
								// original shader is kept for restoring.
								float opacity = replacementMaterial.GetFloat("_Opacity");
								materials.Add(new KeyValuePair<Material, float>(renderer.materials[m], opacity));
								replacements.Add(new KeyValuePair<Material, Shader>(renderer.materials[m], renderer.materials[m].shader));
								renderer.materials[m].shader = replacementShader;
							}
						}
					}
				}
			}
			if (materials.Count > 0)
			{
				// Progress rises from 0 toward 1 with frame time and is reversed for a fade-out.
				// Example: Duration 4 at time 1 gives progress 0.25, so opacity is the target
				// times 0.25, or times 0.75 when fading out.
				for (float time = 0f; time < this.Duration; time += Time.deltaTime)
				{
					float progress = time / this.Duration;
					if (this.FadeOut)
					{
						progress = 1f - progress;
					}
					for (int i = 0; i < materials.Count; i++)
					{
						materials[i].Key.SetFloat("_Opacity", materials[i].Value * progress);
					}
					yield return null;
				}
				// The loop stops short of progress 1, so a fade-in sets the exact target opacity
				// and puts the original shaders back.
				if (!this.FadeOut)
				{
					for (int i = 0; i < materials.Count; i++)
					{
						materials[i].Key.SetFloat("_Opacity", materials[i].Value);
					}
					foreach (KeyValuePair<Material, Shader> keyValuePair in replacements)
					{
						keyValuePair.Key.shader = keyValuePair.Value;
					}
				}
				if (this.FadeOut)
				{
					// After a fade-out, every renderer with at least one material now exposing
					// _Opacity is disabled; replaced shaders stay in place.
					for (int r = 0; r < renderers.Length; r++)
					{
						Renderer renderer = renderers[r];
						for (int m = 0; m < renderer.materials.Length; m++)
						{
							if (renderer.materials[m].HasProperty("_Opacity"))
							{
								renderer.enabled = false;
								break;
							}
						}
					}
				}
			}
		}
		// The component removes itself once done, also when there was nothing to fade.
		base.StopAllCoroutines();
		UnityEngine.Object.DestroyImmediate(this);
		yield break;
	}
}
