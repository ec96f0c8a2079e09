using UnityEngine;

/// <summary>
/// A drop list of ItemTable's entries, or of ImageTable's images (with their tooltips); choosing one sets SelectedItem
/// and sends OnSelectionMethod to OnSelectionObject with the list's GameObject.
/// </summary>
public class AgeControlDropList : AgeControl
{
    public string[] ItemTable = new string[0];

    public string[] TooltipTable;

    public Texture2D[] ImageTable;

    public int SelectedItem;

    public string OnSelectionMethod;

    public GameObject OnSelectionObject;

    public void Select(int item)
    {
        if (this.IsEnabled() && item >= 0 && item < System.Math.Max(this.ItemTable.Length, (this.ImageTable == null) ? 0 : this.ImageTable.Length))
        {
            this.SelectedItem = item;
            this.Send(this.OnSelectionObject, this.OnSelectionMethod);
        }
    }
}
