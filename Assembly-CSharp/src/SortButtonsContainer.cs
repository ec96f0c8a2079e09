/*
 * Builds one SortButton per SortedField found in a sample line prefab. When the table lays lines
 * out horizontally, each button is aligned with its column. The table starts sorted by the
 * leftmost column. SetContent must come first: it stores the prefab and selection client and
 * initializes the table's comparer, which the initial simulated click in CreateSorts already uses.
 * A click flows from SortButton.OnSortCB into OnSort, which clears the other indicators, passes
 * the field to the table and notifies the optional selection client.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class SortButtonsContainer : MonoBehaviour
{
    public Transform SortButtonPrefab;
    public SortedLinesTable SortedLinesTable;
    private Transform sampleLinePrefab;
    private List<StaticString> categories;
    private GameObject selectionClient;

    public List<SortButton> SortButtons { get; set; }

    private AgeTransform AgeTransform
    {
        get
        {
            AgeTransform ageTransform = this.GetComponent<AgeTransform>();
            return ageTransform;
        }
    }

    public void SetContent(Transform sampleLinePrefab, string guiElementPrefix, GameObject selectionClient = null)
    {
        this.sampleLinePrefab = sampleLinePrefab;
        this.selectionClient = selectionClient;
        this.SortedLinesTable.Initialize();
        this.CreateSorts(guiElementPrefix);
    }

    public void UnsetContent()
    {
        this.DestroySorts();
        this.selectionClient = null;
        this.sampleLinePrefab = null;
    }

    public void OnSort(SortButton sortButton)
    {
        // The comparison is by reference, so the clicked button keeps the direction it just set in
        // OnSortCB. Children without a SortButton are skipped.
        for (int i = 0; i < this.AgeTransform.GetChildren().Count; i++)
        {
            SortButton childButton = this.AgeTransform.GetChildren()[i].GetComponent<SortButton>();
            if (childButton != null && childButton != sortButton)
            {
                childButton.CornerAscendingImage.AgeTransform.Visible = false;
                childButton.CornerDescendingImage.AgeTransform.Visible = false;
            }
        }
        this.SortedLinesTable.SetSort(sortButton.Field);
        if (this.selectionClient != null)
        {
            // DontRequireReceiver lets the selection client lack an OnSort method without Unity
            // reporting an error.
            this.selectionClient.SendMessage("OnSort", SendMessageOptions.DontRequireReceiver);
        }
    }

    private void CreateSorts(string guiElementPrefix)
    {
        this.SortButtons = new List<SortButton>();
        // A temporary instance of the line prefab is created only to read its SortedField
        // components, then destroyed. Unity's Destroy takes effect at the end of the frame, so the
        // components can still be read in the loop below.
        Transform transform = UnityEngine.Object.Instantiate(this.sampleLinePrefab) as Transform;
        SortedField[] componentsInChildren = transform.GetComponentsInChildren<SortedField>();
        UnityEngine.Object.Destroy(transform.gameObject);
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            // Names such as "1SortPriceButton" start with the column index, which keeps them
            // distinct even when two columns share a property.
            string name = (i + 1).ToString() + "Sort" + componentsInChildren[i].SortProperty + "Button";
            AgeTransform ageTransform = this.AgeTransform.InstanciateChild(this.SortButtonPrefab, name);
            SortButton sortButton = ageTransform.GetComponent<SortButton>();
            sortButton.SetContent(componentsInChildren[i].SortProperty, guiElementPrefix, this);
            // Only left-to-right or right-to-left tables copy column position and width from the
            // sample line. For other orders, the buttons keep the prefab geometry.
            if (this.SortedLinesTable.AgeTransform.FirstOrder == AgeTableSortOrder.LeftToRight || this.SortedLinesTable.AgeTransform.FirstOrder == AgeTableSortOrder.RightToLeft)
            {
                sortButton.AgeTransform.X = componentsInChildren[i].AgeTransform.X;
                sortButton.AgeTransform.Width = componentsInChildren[i].AgeTransform.Width;
            }
            this.SortButtons.Add(sortButton);
        }
        // Sorting by X makes index 0 the leftmost header. That header receives a simulated click,
        // which starts the table in ascending order on its field.
        this.SortButtons.Sort((SortButton left, SortButton right) => left.AgeTransform.X.CompareTo(right.AgeTransform.X));
        if (this.SortButtons.Count > 0)
        {
            this.SortButtons[0].OnSortCB(null);
        }
    }

    private void DestroySorts()
    {
        // The comparer is dropped first, then every button is unset and all children are
        // destroyed.
        this.SortedLinesTable.Uninitialize();
        List<AgeTransform> children = this.AgeTransform.GetChildren();
        for (int i = 0; i < children.Count; i++)
        {
            SortButton sortButton = children[i].GetComponent<SortButton>();
            if (sortButton != null)
            {
                sortButton.UnsetContent();
            }
        }
        this.AgeTransform.DestroyAllChildren();
    }
}
