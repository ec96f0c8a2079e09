/*
 * On Start, tints the icon and title with 0.95 on each color channel and full alpha, slightly
 * darkening them. Either field may be left unassigned.
 */
using UnityEngine;

public class TitleTinter : MonoBehaviour
{
    public const float IconIntensity = 0.95f;
    public const float TitleIntensity = 0.95f;

    public AgePrimitiveImage Icon;

    public AgePrimitiveLabel Title;

    private void Start()
    {
        if (this.Icon != null)
        {
            this.Icon.TintColor = new Color(0.95f, 0.95f, 0.95f, 1f);
        }
        if (this.Title != null)
        {
            this.Title.TintColor = new Color(0.95f, 0.95f, 0.95f, 1f);
        }
    }
}
