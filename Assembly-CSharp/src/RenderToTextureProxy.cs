/*
 * Wraps an offscreen render texture behind a single-owner lock. Lock binds the texture as the
 * render target for one instigator object and can clear it. While locked, the owner may read it
 * back into a new Texture2D or publish it as a global shader texture, and Unlock releases it and
 * restores the default target. Every call after Lock compares the passed instigator to the stored
 * one by reference and does nothing, or returns null, when they differ.
 */
using System;
using UnityEngine;

public class RenderToTextureProxy
{
    private GameObject renderObject;
    private Camera renderCamera;
    private RenderTexture renderTexture;
    /// <summary>
    /// Current lock owner; the checks treat null as unlocked.
    /// </summary>
    private object instigator;

    public RenderToTextureProxy(int width, int height, RenderTextureFormat format = UnityEngine.RenderTextureFormat.ARGB32, TextureWrapMode textureWrapMode = UnityEngine.TextureWrapMode.Clamp)
    {
        // Zero or negative sizes throw ArgumentException with the parameter name as message.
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
        // 16-bit depth buffer; Create below allocates the texture on the GPU before the camera
        // targets it.
        this.renderTexture = new RenderTexture(this.Width, this.Height, 16);
        this.renderTexture.format = format;
        this.renderTexture.useMipMap = false;
        this.renderTexture.wrapMode = textureWrapMode;

        this.renderTexture.Create();

        // The camera sits on an inactive object and is itself disabled, so it never renders on its
        // own; Lock uses its magenta background as the clear colour.
        this.renderObject = new GameObject("RenderToTextureWrapper.RenderCamera");
        this.renderObject.SetActive(false);

        this.renderCamera = this.renderObject.AddComponent<Camera>();
        this.renderCamera.aspect = 1f;
        this.renderCamera.backgroundColor = Color.magenta;
        this.renderCamera.clearFlags = CameraClearFlags.SolidColor;
        this.renderCamera.depth = -10.1f;
        this.renderCamera.enabled = false;
        this.renderCamera.orthographic = true;
        this.renderCamera.projectionMatrix = Matrix4x4.identity;
        this.renderCamera.targetTexture = this.renderTexture;
    }

    public int Height { get; private set; }
    public int Width { get; private set; }
    public RenderTexture RenderTexture { get { return this.renderTexture; } }

    /// <summary>
    /// Fails while any instigator holds the lock, including the same one, so locks do not nest.
    /// </summary>
    public bool Lock(object instigator, bool clear = true)
    {
        if (this.instigator != null)
        {
            return false;
        }

        this.instigator = instigator;

        Graphics.SetRenderTarget(this.renderTexture);
        if (clear)
        {
            // Clears both depth and colour.
            GL.Clear(true, true, this.renderCamera.backgroundColor);
        }
        return true;
    }

    /// <summary>
    /// Returns null unless called by the current owner; each call allocates a new Texture2D that
    /// this class does not keep.
    /// </summary>
    public Texture2D GetCurrentRenderTexture(object instigator, TextureFormat format, TextureWrapMode wrapMode = UnityEngine.TextureWrapMode.Clamp, bool useMipmaps = true, bool compress = true)
    {
        Texture2D result = null;

        if (instigator == this.instigator)
        {
            // ReadPixels copies from the active render texture, so this must be set first; it
            // stays active afterward.
            RenderTexture.active = renderTexture;
            result = new Texture2D(this.Width, this.Height, format, useMipmaps);
            result.wrapMode = wrapMode;
            result.ReadPixels(new Rect(0, 0, this.Width, this.Height), 0, 0, false);
            // Uploads the pixels, builds mipmaps only when requested, and leaves the texture
            // readable.
            result.Apply(useMipmaps, false);

            if (compress)
            {
                // Compresses with high quality.
                result.Compress(true);
            }
        }

        return result;
    }

    public void SendRenderTextureToShader(object instigator, string textureName)
    {
        if (instigator == this.instigator)
        {
            if (this.renderTexture != null)
            {
                Shader.SetGlobalTexture(textureName, this.renderTexture);
            }
        }
    }

    public void Unlock(object instigator, out Texture2D texture, TextureFormat format, TextureWrapMode wrapMode = UnityEngine.TextureWrapMode.Clamp, bool useMipmaps = true, bool compress = true)
    {
        texture = null;

        // The read-back must come before the owner is cleared, since GetCurrentRenderTexture
        // checks ownership.
        if (this.instigator != null && instigator == this.instigator)
        {
            texture = this.GetCurrentRenderTexture(instigator, format, wrapMode, useMipmaps, compress);
            this.instigator = null;

            // Null switches rendering back to the screen.
            Graphics.SetRenderTarget(null);
        }
    }

    /// <summary>
    /// Releases the lock without reading anything back.
    /// </summary>
    public void Unlock(object instigator)
    {
        if (this.instigator != null && instigator == this.instigator)
        {
            this.instigator = null;

            Graphics.SetRenderTarget(null);
        }
    }
}
