/*
 * Adds an optional blurred backdrop to GUI screens. When a screen is shown with background capture
 * enabled and a Backdrop set, it renders the camera view into a reduced-size texture, blurs it and
 * shows it as the backdrop. The capture coroutine hides the backdrop, sends the camera's output to
 * a temporary render texture and disables the world controller, waits for frames to render, then
 * Blur downsamples the image and blurs it repeatedly into a texture shared by all screens. OnHide
 * stops any capture still running, releases the camera's temporary texture and turns the world
 * controller back on.
 */
using System;
using System.Collections;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

using UnityEngine;

public class GuiScreen : Cyrotor.Unity.Gui.GuiScreen
{
    /// <summary>
    /// Step by which the tap offset grows on each blur pass; with 0.33 the offsets run 0.5, 0.83
    /// and so on, up to 2.81 on the eighth pass.
    /// </summary>
    public const float DefaultCaptureBackgroundBlurSpread = 0.33f;

    public const int DefaultCaptureBackgroundBlurIterations = 8;

    /// <summary>
    /// Used for all four tint channels, giving opaque white.
    /// </summary>
    public const float BackdropTintIntensity = 1f;

    public AgePrimitiveImage Backdrop;

    /// <summary>
    /// Copied from the defaults in OnLoad only when a Backdrop exists; otherwise they stay 0, and
    /// Blur then runs only its first pass.
    /// </summary>
    protected float captureBackgroundBlurSpread;
    
    protected int captureBackgroundBlurIterations;

    /// <summary>
    /// Shared by every screen instance; Blur creates it when first needed and OnApplicationQuit
    /// destroys it.
    /// </summary>
    private static Material captureBackgroundBlurMaterial;

    private static Material captureBackgroundMaterial;

    /// <summary>
    /// Reduced-size capture shared by all screens. CoCaptureBackgroundTexture rebuilds it when the
    /// screen size changes, and Blur writes the result into it.
    /// </summary>
    private static Texture2D captureBackgroundTexture;

    /// <summary>
    /// Set once a capture begins, so that OnHide knows the camera may be rendering into a temporary
    /// texture that must be released.
    /// </summary>
    private bool hasCapturedBackground;

    public bool EnableCaptureBackgroundOnShow { get; set; }

    public bool EnableMenuAudioLayer { get; protected set; }

    public virtual void RefreshContent()
    { }

    /// <summary>
    /// Shows a hidden screen with the given parameters, or only refreshes a visible one, in which
    /// case the parameters are not used.
    /// </summary>
    public virtual void ShowOrRefresh(params object[] parameters)
    { 
        if (!this.IsVisible)
        {
            this.Show(parameters);
        }
        else 
        {
            this.RefreshContent();
        }
    }

    /// <summary>
    /// The materials and texture are static, so they outlive any single screen and are destroyed
    /// here; DestroyImmediate frees them at once rather than at the end of the frame.
    /// </summary>
    protected void OnApplicationQuit()
    {
        if (captureBackgroundBlurMaterial != null)
        {
            UnityEngine.Object.DestroyImmediate(captureBackgroundBlurMaterial);
            captureBackgroundBlurMaterial = null;
        }

        if (captureBackgroundMaterial != null)
        {
            UnityEngine.Object.DestroyImmediate(captureBackgroundMaterial);
            captureBackgroundMaterial = null;
        }

        if (captureBackgroundTexture != null)
        {
            UnityEngine.Object.DestroyImmediate(captureBackgroundTexture);
            captureBackgroundTexture = null;
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Stops a capture still in progress; the string form matches the string-based
        // StartCoroutine in OnShow.
        base.StopCoroutine("CoCaptureBackgroundTexture");

        // re-enable the worldview
        if (this.hasCapturedBackground == true)
        {
            ICameraService cameraService = Services.GetService<ICameraService>();
            if (cameraService != null)
            {
                // Only a screen that captured, and still finds a camera target texture, releases
                // it and re-enables the world controller; clearing targetTexture sends the
                // camera's output back to the screen.
                if (cameraService.Camera.targetTexture != null)
                {
                    RenderTexture.ReleaseTemporary(cameraService.Camera.targetTexture);
                    cameraService.Camera.targetTexture = null;

                    IViewService viewService = Services.GetService<IViewService>();
                    if (viewService != null)
                    {
                        WorldView worldView = viewService.CurrentView as WorldView;
                        if (worldView != null)
                        {
                            worldView.WorldController.enabled = true;
                        }
                    }
                }
            }
        }

        // Reset so that a later hide without a new capture leaves the camera alone.
        this.hasCapturedBackground = false;
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        // Runs the base load first, then applies the blur defaults and the tint only when a
        // Backdrop is assigned.
        yield return base.OnLoad();

        if (this.Backdrop != null)
        {
            this.captureBackgroundBlurSpread = DefaultCaptureBackgroundBlurSpread;
            this.captureBackgroundBlurIterations = DefaultCaptureBackgroundBlurIterations;
            this.Backdrop.TintColor = new Color(BackdropTintIntensity, BackdropTintIntensity, BackdropTintIntensity, BackdropTintIntensity);
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // The capture starts only after the base show has finished.
        yield return base.OnShow(parameters);

        if (this.ShouldCaptureBackground())
        {
            base.StartCoroutine("CoCaptureBackgroundTexture");
        }
    }

    /// <summary>
    /// Subclasses can override this to decide when to capture. By default it needs both the enable
    /// flag and a Backdrop, and OnEndCaptureBackground relies on that when it writes to Backdrop.
    /// </summary>
    protected virtual bool ShouldCaptureBackground()
    {
        return this.EnableCaptureBackgroundOnShow && (this.Backdrop != null);
    }

    /// <summary>
    /// Hides the backdrop until a new capture is ready.
    /// </summary>
    protected virtual void OnStartCaptureBackground()
    {
        if (this.Backdrop != null)
        {
            this.Backdrop.AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// Shows the backdrop again only when a texture was produced; with a null texture it stays
    /// hidden. Bilinear filtering smooths the reduced-size image.
    /// </summary>
    protected virtual void OnEndCaptureBackground(Texture2D backgroundTexture)
    {
        if (backgroundTexture != null)
        {
            this.Backdrop.Image = backgroundTexture;
            this.Backdrop.Image.filterMode = FilterMode.Bilinear;
            this.Backdrop.AgeTransform.Visible = true;
        }
    }

    /// <summary>
    /// Divisor for the capture size: a 1920 × 1080 screen gives 480 × 270 textures, and integer
    /// division drops any remainder.
    /// </summary>
    private static int imageReduction = 4;

    /// <summary>
    /// Needs captureBackgroundTexture, and returns without touching it if the blur shader cannot be
    /// found. It reads from RenderTexture.active, which CoCaptureBackgroundTexture points at the
    /// camera target; when no render target is active, it reads from the shared texture itself.
    /// </summary>
    private void Blur()
    {
        if (captureBackgroundTexture == null)
        {
            return;
        }

        if (captureBackgroundBlurMaterial == null)
        {
            Shader blurShader = Shader.Find("Cyrotor/BlurEffect");
            if (blurShader != null)
            {
                captureBackgroundBlurMaterial = new Material(blurShader);
            }
        }

        if (captureBackgroundBlurMaterial == null)
        {
            return;
        }

        // Two reduced-size temporaries take turns: each pass reads one and writes the other.
        RenderTexture rt = RenderTexture.GetTemporary(Screen.width / imageReduction, Screen.height / imageReduction, 0);
        RenderTexture rt2 = RenderTexture.GetTemporary(Screen.width / imageReduction, Screen.height / imageReduction, 0);

        float ofs = 1f;

        // The first pass copies the source into rt using four diagonal taps at offset 1.
        if (RenderTexture.active != null)
        {
            Graphics.BlitMultiTap(RenderTexture.active, rt, captureBackgroundBlurMaterial, new Vector2[] {
            new Vector2(-ofs, -ofs),
            new Vector2(-ofs,  ofs),
            new Vector2(ofs,  ofs),
            new Vector2( ofs, -ofs)
        });
        }
        else
        {
            Graphics.BlitMultiTap(captureBackgroundTexture, rt, captureBackgroundBlurMaterial, new Vector2[] {
            new Vector2(-ofs, -ofs),
            new Vector2(-ofs,  ofs),
            new Vector2(ofs,  ofs),
            new Vector2( ofs, -ofs)
        });
        }

        bool oddEven = true;
        // Pass i uses offset 0.5 + i × spread; with the defaults, 8 passes run from 0.5 to 2.81,
        // alternating rt to rt2 and rt2 to rt.
        for (int i = 0; i < captureBackgroundBlurIterations; i++)
        {
            if (oddEven)
            {
                ofs = 0.5f + i * captureBackgroundBlurSpread;
                Graphics.BlitMultiTap(rt, rt2, captureBackgroundBlurMaterial, new Vector2[] {
                new Vector2(-ofs, -ofs),
                new Vector2(-ofs,  ofs),
                new Vector2(ofs,  ofs),
                new Vector2( ofs, -ofs)
            });
            }
            else
            {
                ofs = 0.5f + i * captureBackgroundBlurSpread;
                Graphics.BlitMultiTap(rt2, rt, captureBackgroundBlurMaterial, new Vector2[] {
                new Vector2(-ofs,-ofs),
                new Vector2(-ofs,ofs),
                new Vector2(ofs,ofs),
                new Vector2(ofs,-ofs)
            });
            }
            oddEven = !oddEven;
        }

        // oddEven flips once per pass, so it is true exactly when the last write went to rt, or
        // when no passes ran and rt holds the first pass; with 8 passes the result ends in rt.
        if (oddEven)
        {
            RenderTexture.active = rt;
        }
        else
        {
            RenderTexture.active = rt2;
        }

        // ReadPixels copies the active render texture into the shared texture, and Apply uploads
        // the change. Both use the same reduced size, so the full image fits.
        captureBackgroundTexture.ReadPixels(new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height), 0, 0);
        captureBackgroundTexture.Apply();

        // Clears the active target before releasing, so no released texture stays bound.
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        RenderTexture.ReleaseTemporary(rt2);
    }

    /// <summary>
    /// Two end-of-frame waits are used: after the second, the scene has been rendered into the
    /// camera's temporary texture for Blur to read. The camera stays pointed at that texture, and
    /// the world controller stays off, until OnHide undoes both.
    /// </summary>
    private IEnumerator CoCaptureBackgroundTexture()
    {
        OnStartCaptureBackground();
        // A texture from an earlier capture at a different screen size is destroyed and rebuilt.
        // For example, after resizing from 1920 to 1280 wide, a 480-wide texture no longer matches
        // 320.
        if (captureBackgroundTexture != null && (captureBackgroundTexture.width != Screen.width / imageReduction || captureBackgroundTexture.height != Screen.height / imageReduction))
        {
            UnityEngine.Object.Destroy(captureBackgroundTexture);
            captureBackgroundTexture = null;
        }

        if (captureBackgroundTexture == null)
        {
            // Created once and reused by later captures of the same size; the format has no alpha.
            captureBackgroundTexture = new Texture2D(Screen.width / imageReduction, Screen.height / imageReduction, TextureFormat.RGB24, false);
            if (captureBackgroundTexture == null)
            {
                yield break;
            }
        }

        // the next round trip should capture the static background
        this.hasCapturedBackground = true;
        yield return new WaitForEndOfFrame();

        ICameraService cameraService = Services.GetService<ICameraService>();
        // Without a camera service, Blur still runs, reading whatever render target is active or
        // else the shared texture itself.
        if (cameraService != null)
        {
            cameraService.Camera.targetTexture = RenderTexture.GetTemporary(Screen.width / imageReduction, Screen.height / imageReduction, 0);

            IViewService viewService = Services.GetService<IViewService>();
            if (viewService != null)
            {
                WorldView worldView = viewService.CurrentView as WorldView;
                if (worldView != null)
                {
                    worldView.WorldController.enabled = false;
                }
            }

            // next round trip should capture a background and store it in the camera's target texture
            yield return new WaitForEndOfFrame();

            // clone the render texture into our static texture and blur it
            RenderTexture.active = cameraService.Camera.targetTexture;
        }

        // Blur leaves the result in the shared texture, which is then given to the backdrop.
        this.Blur();
        this.OnEndCaptureBackground(captureBackgroundTexture);
    }
}
