/*
 * Blends up to three global shader values (a float, a vector and a color) between their active and
 * inactive settings by the layer's opacity. Property IDs are resolved once in OnLoad. The blend is
 * then pushed on load and on every fade, and destroying the layer pushes opacity 0, which leaves
 * the inactive values in place.
 */
using System.Collections;

using UnityEngine;

public class ShaderParameterLayer : Layer
{
    public string ShaderParameterNameFloat;
    public float ValueFloatActif;
    public float ValueFloatNotActif;
    public string ShaderParameterNameVector;
    public Vector4 ValueVectorActif;
    public Vector4 ValueVectorNotActif;
    public string ShaderParameterNameColor;
    public Color ValueColorActif;
    public Color ValueColorNotActif;

    /// <summary>
    /// -1 marks a parameter whose name is empty; ApplyShaderParameter leaves that global untouched.
    /// </summary>
    private int shaderParameterNameFloatId = -1;
    private int shaderParameterNameVectorId = -1;
    private int shaderParameterNameColorId = -1;

    #region Mono

    protected override IEnumerator OnLoad(WorldViewTechnique worldViewTechnique)
    {
        yield return base.OnLoad(worldViewTechnique);

        ExtractShaderPropertyId();

        // ExtractShaderPropertyId must run first, or every ID is still -1 and nothing is set.
        ApplyShaderParameter(this.Opacity);
    }

    protected virtual void OnDestroy()
    {
        ApplyShaderParameter(0);
    }

    protected override void OnFade()
    {
        base.OnFade();

        ApplyShaderParameter(this.Opacity);
    }

    private void ExtractShaderPropertyId()
    {
        // The name fields must not be null, since Length is read directly; an empty name disables
        // that parameter.
        if (ShaderParameterNameFloat.Length > 0)
        {
            shaderParameterNameFloatId = Shader.PropertyToID(ShaderParameterNameFloat);
        }
        else
        {
            shaderParameterNameFloatId = -1;
        }

        if (ShaderParameterNameVector.Length > 0)
        {
            shaderParameterNameVectorId = Shader.PropertyToID(ShaderParameterNameVector);
        }
        else
        {
            shaderParameterNameVectorId = -1;
        }

        if (ShaderParameterNameColor.Length > 0)
        {
            shaderParameterNameColorId = Shader.PropertyToID(ShaderParameterNameColor);
        }
        else
        {
            shaderParameterNameColorId = -1;
        }
    }

    #endregion

    #region Private Methods

    private void ApplyShaderParameter(float opacity)
    {
        if (shaderParameterNameVectorId != -1)
        {
            // Linear blend: opacity 1 gives the active value and 0 the inactive one, while 0.25
            // with active 8 and inactive 4 gives 5.
            Vector4 valueLerp = opacity * ValueVectorActif + (1.0f - opacity) * ValueVectorNotActif;
            Shader.SetGlobalVector(shaderParameterNameVectorId, valueLerp);
        }
        if (shaderParameterNameFloatId != -1)
        {
            float valueLerp = opacity * ValueFloatActif + (1.0f - opacity) * ValueFloatNotActif;
            Shader.SetGlobalFloat(shaderParameterNameFloatId, valueLerp);
        }
        if (shaderParameterNameColorId != -1)
        {
            Color valueLerp = opacity * ValueColorActif + (1.0f - opacity) * ValueColorNotActif;
            Shader.SetGlobalColor(shaderParameterNameColorId, valueLerp);
        }
    }

    #endregion
}
