using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root of the GUI toolkit: the cursor, the control under it (ActiveControl), the control with the keyboard
/// focus, and the dynamic textures loaded by path. One is made on first use when the scene has none.
/// </summary>
public class AgeManager : MonoBehaviour
{
    private static AgeManager instance;

    private readonly Dictionary<string, Texture2D> dynamicTextures = new Dictionary<string, Texture2D>();

    public AgeControl ActiveControl { get; set; }

    public AgeControl FocusedControl { get; set; }

    public static AgeManager Instance
    {
        get
        {
            if (AgeManager.instance == null)
            {
                AgeManager.instance = new GameObject("AgeManager").AddComponent<AgeManager>();
            }

            return AgeManager.instance;
        }
    }

    /// <summary>
    /// Whether the mouse is over a GUI control.
    /// </summary>
    public static bool IsMouseCovered
    {
        get { return AgeManager.instance != null && AgeManager.instance.ActiveControl != null; }
    }

    /// <summary>
    /// Whether the mouse wheel goes to the GUI: a scroll view is under the mouse.
    /// </summary>
    public static bool IsWheelGrabbed
    {
        get { return AgeManager.instance != null && AgeManager.instance.ActiveControl is AgeControlScrollView; }
    }

    /// <summary>
    /// The cursor in GUI coordinates (from the top left of the screen).
    /// </summary>
    public Vector2 Cursor
    {
        get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }
    }

    /// <summary>
    /// The texture at that resource path, loaded once and kept until released, named by its path; a blank
    /// placeholder when the resource is missing; none for no path.
    /// </summary>
    public Texture2D FindDynamicTexture(string path, bool keepLoaded = false)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        Texture2D texture;
        if (!this.dynamicTextures.TryGetValue(path, out texture) || texture == null)
        {
            texture = Resources.Load(path) as Texture2D;
            if (texture == null)
            {
                texture = new Texture2D(1, 1);
            }

            texture.name = path;
            this.dynamicTextures[path] = texture;
        }

        return texture;
    }

    public void ReleaseDynamicTexture(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            this.dynamicTextures.Remove(path);
        }
    }

    protected virtual void Awake()
    {
        if (AgeManager.instance == null)
        {
            AgeManager.instance = this;
        }
    }
}
