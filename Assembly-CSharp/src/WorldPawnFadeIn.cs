/*
 * Fades every child renderer's materials in or out over Duration seconds by scaling their _Opacity
 * value, then removes itself. A material without _Opacity is switched to a shader named after its
 * own plus Suffix, or else to ReplacementShaderName, provided that shader has _Opacity. Fading in
 * restores those shaders at the end, while fading out finishes by disabling the renderers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldPawnFadeIn : MonoBehaviour
{
    /// <summary>
    /// Fallback shader, used only when no shader named with the original name plus Suffix is found.
    /// </summary>
    public string ReplacementShaderName;

    /// <summary>
    /// When true, opacity falls from full toward zero and renderers are disabled afterwards; when
    /// false, it rises to full.
    /// </summary>
    public bool FadeOut;
    public float Duration = 4f;

    public string Suffix = " (Alpha)";


    protected virtual void Start()
    {
        this.StartCoroutine(this.FadeIn());
    }

    private IEnumerator FadeIn() 
    {
        Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
        if (renderers != null)
        {
            List<KeyValuePair<Material, float>> materials = new List<KeyValuePair<Material, float>>();
            List<KeyValuePair<Material, Shader>> replacements = new List<KeyValuePair<Material, Shader>>();
            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                for (int j = 0; j < renderer.materials.Length; j++)
                {
                    // Materials that already have _Opacity keep their own shader, and their
                    // current value is stored as the full opacity to scale.
                    if (renderer.materials[j].HasProperty("_Opacity"))
                    {
                        float opacity = renderer.materials[j].GetFloat("_Opacity");
                        materials.Add(new KeyValuePair<Material, float>(renderer.materials[j], opacity));
                    }
                    else
                    {
                        string replacementShaderName = renderer.materials[j].shader.name + this.Suffix;
                        Shader replacementShader = Shader.Find(replacementShaderName);
                        
                        if (replacementShader == null && !string.IsNullOrEmpty(ReplacementShaderName)) 
                        {
                            replacementShader = Shader.Find(ReplacementShaderName);
                        }


                        if (replacementShader != null)
                        {
                            // A temporary material reads the replacement shader's default
                            // _Opacity, which becomes the full value for the swapped material. It
                            // is destroyed right after.
                            Material material = new Material(replacementShader);
                            if (material.HasProperty("_Opacity"))
                            {
                                float opacity = material.GetFloat("_Opacity");
                                materials.Add(new KeyValuePair<Material, float>(renderer.materials[j], opacity));
                                // The old shader is recorded so a fade-in can put it back.
                                replacements.Add(new KeyValuePair<Material, Shader>(renderer.materials[j], renderer.materials[j].shader));
                                renderer.materials[j].shader = replacementShader;
                            }
                            Destroy(material);
                        }
                    }
                }
            }

            if (materials.Count > 0)
            {
                float time = 0.0f;
                // progress = time / Duration never reaches 1 inside the loop. Example: Duration 4
                // with 0.5 s frames sets 0, 0.125 … 0.875 of full opacity, or the reverse, 1 …
                // 0.125, when fading out. A Duration of 0 or less skips the loop.
                while (time < this.Duration)
                {
                    float progress = time / this.Duration;

                    if (this.FadeOut)
                    {
                        progress = 1f - progress;
                    }

                    for (int j = 0; j < materials.Count; j++)
                    {
                        materials[j].Key.SetFloat("_Opacity", materials[j].Value * progress);
                    }
                    yield return null;
                    time += Time.deltaTime;
                }

                // Fade-in writes the exact stored opacity, because the loop stops short of it, and
                // then restores the original shaders.
                if (!FadeOut)
                {
                    for (int j = 0; j < materials.Count; j++)
                    {
                        materials[j].Key.SetFloat("_Opacity", materials[j].Value);

                    }
                    foreach (var keyPair in replacements)
                    {
                        keyPair.Key.shader = keyPair.Value;
                    }
                }

                // A renderer is disabled if any of its materials now has _Opacity. This includes
                // swapped materials, since their shaders were not restored on fade-out.
                if (this.FadeOut)
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        Renderer renderer = renderers[i];
                        for (int j = 0; j < renderer.materials.Length; j++)
                        {
                            if (renderer.materials[j].HasProperty("_Opacity"))
                            {
                                renderer.enabled = false;
                                break;
                            }
                        }
                    }
                }
            }
        }


        // Runs whether or not any material was faded, so the component removes itself after a
        // single pass.
        this.StopAllCoroutines();
        DestroyImmediate(this);
    }
}
