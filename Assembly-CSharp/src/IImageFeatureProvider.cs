/*
 * Returns a Texture2D for a requested icon size and reports success through its bool result.
 */
using Cyrotor;

public interface IImageFeatureProvider
{
    bool TryGetTextureFromIcon(StaticString size, out UnityEngine.Texture2D texture);
}
