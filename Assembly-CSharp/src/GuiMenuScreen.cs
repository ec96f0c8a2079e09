/*
 * Base for menu screens that builds a breadcrumb label and configures slide, fade and scale
 * transitions between menu levels. OnLoad caches the alpha, anchor and scale modifiers from the
 * same GameObject. The two setup methods change only the modifiers that were found, so before
 * OnLoad they do nothing beyond setting the pivot. Going down a level slides the screen in from
 * one side and going up slides it in from the other, both scaling from ScaleRatio to full size.
 */
using System.Collections;
using System.Text;
using UnityEngine;

public class GuiMenuScreen : GuiScreen
{
    #region Public members
    public AgePrimitiveLabel MenuBreadcrumb;

    public float AppearanceSpeed = 0.3f;
    public float ScaleRatio = 0.3f;
    public float ScreenFactor = 0.5f;
    #endregion

    #region Private members
    private AgeModifierAlpha modifierAlpha;
    private AgeModifierAnchor modifierAnchor;
    private AgeModifierScale modifierScale;
    #endregion

    /// <summary>
    /// Reused buffer, filled by AgeUtils.CleanLine each time a breadcrumb is built.
    /// </summary>
    private System.Text.StringBuilder cleanLine = new System.Text.StringBuilder();

    /// <summary>
    /// The base returns an empty name and ignores assignments; derived screens override it to
    /// supply their own name.
    /// </summary>
    public virtual string MenuName
    {
        get
        {
            return string.Empty;
        }
        set
        {
        }
    }

    public virtual void SetBreadcrumb(string previousRank)
    {
        string menuName = AgeLocalizer.Instance.LocalizeString(MenuName);

        // With no previous trail, the label shows only the prefixed menu name and no separator.
        if (!string.IsNullOrEmpty(previousRank))
        {
            AgeUtils.CleanLine(previousRank, ref cleanLine);
            MenuBreadcrumb.Text = cleanLine.ToString() + " > #FFFCC5#" + menuName;
        }
        else
        {
            MenuBreadcrumb.Text = "#FFFCC5#" + menuName;
        }

        // Offset is minus half the menu name's width as measured by the label's font, honouring
        // ForceCaps; a 200 px name gives -100. The trail's width is not counted.
        MenuBreadcrumb.AgeTransform.PixelOffsetRight = -0.5f * MenuBreadcrumb.Font.ComputeTextWidth(menuName, MenuBreadcrumb.ForceCaps, false);
    }

    public void SetupDepthDown()
    {
        // Only this method sets the pivot; SetupDepthUp leaves whatever pivot is already set.
        AgeTransform.PivotMode = AgePivotMode.Center;
        if (this.modifierAlpha != null)
        {
            this.modifierAlpha.Duration = this.AppearanceSpeed;
        }

        if (this.modifierAnchor != null)
        {
            this.modifierAnchor.Duration = this.AppearanceSpeed;
            this.modifierAnchor.AnimateLeftOffset = true;
            // Offset is a fraction of the current screen width: at 1920 px and 0.5 the left offset
            // starts at 960, the right offset at -960, and both end at 0.
            this.modifierAnchor.StartLeftOffset = this.ScreenFactor * Screen.width;
            this.modifierAnchor.EndLeftOffset = 0f;
            this.modifierAnchor.AnimateRightOffset = true;
            this.modifierAnchor.StartRightOffset = -this.modifierAnchor.StartLeftOffset;
            this.modifierAnchor.EndRightOffset = -this.modifierAnchor.EndLeftOffset;
        }

        if (this.modifierScale != null)
        {
            this.modifierScale.Duration = this.AppearanceSpeed;
            this.modifierScale.StartScale = this.ScaleRatio;
            this.modifierScale.EndScale = 1f;
        }
    }

    public void SetupDepthUp()
    {
        if (this.modifierAlpha != null)
        {
            this.modifierAlpha.Duration = this.AppearanceSpeed;
        }

        if (this.modifierAnchor != null)
        {
            this.modifierAnchor.Duration = this.AppearanceSpeed;
            this.modifierAnchor.AnimateLeftOffset = true;
            // Same slide as SetupDepthDown with the start sign reversed, so the screen enters from
            // the opposite side.
            this.modifierAnchor.StartLeftOffset = -(this.ScreenFactor * Screen.width);
            this.modifierAnchor.EndLeftOffset = 0f;
            this.modifierAnchor.AnimateRightOffset = true;
            this.modifierAnchor.StartRightOffset = -this.modifierAnchor.StartLeftOffset;
            this.modifierAnchor.EndRightOffset = -this.modifierAnchor.EndLeftOffset;
        }

        if (this.modifierScale != null)
        {
            this.modifierScale.Duration = this.AppearanceSpeed;
            this.modifierScale.StartScale = this.ScaleRatio;
            this.modifierScale.EndScale = 1f;
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        // GetComponent yields null for a missing modifier, and the setup methods skip those.
        this.modifierAlpha = GetComponent<AgeModifierAlpha>();
        this.modifierAnchor = GetComponent<AgeModifierAnchor>();
        this.modifierScale = GetComponent<AgeModifierScale>();
    }
}
