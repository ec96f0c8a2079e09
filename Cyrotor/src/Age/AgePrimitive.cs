using UnityEngine;

/// <summary>
/// What an element draws (image, text, sector...), tinted by TintColor. No renderer runs here: a primitive
/// holds what it would draw.
/// </summary>
public class AgePrimitive : MonoBehaviour
{
    public Color TintColor = Color.white;

    public AgeTransform AgeTransform
    {
        get { return this.GetComponent<AgeTransform>(); }
    }
}
