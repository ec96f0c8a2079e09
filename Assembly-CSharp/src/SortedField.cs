/*
 * Marks one column in a line prefab. SortProperty names the SortedLine property the column sorts
 * by, and its transform supplies the header position and width.
 */
using UnityEngine;

public class SortedField : MonoBehaviour
{
    public string SortProperty;

    public AgeTransform AgeTransform
    {
        get
        {
            AgeTransform ageTransform = this.GetComponent<AgeTransform>();
            return ageTransform;
        }
    }
}
