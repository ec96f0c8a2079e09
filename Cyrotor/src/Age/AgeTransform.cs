using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The layout node of every GUI element: a rectangle (X, Y, Width, Height, relative to the parent's) with its
/// visibility, alpha and enable state. Its children are the AgeTransforms of its child GameObjects, in order; as a
/// table it makes, refreshes and arranges them one after another.
/// </summary>
public class AgeTransform : MonoBehaviour
{
    /// <summary>
    /// Arranged tables place their children top to bottom when true, left to right when false.
    /// </summary>
    public bool VerticalTable = true;

    public float X;

    public float Y;

    public float Z;

    public float Width;

    public float Height;

    public float Alpha = 1f;

    public bool Visible = true;

    public bool Enable = true;

    public float UniformScale = 1f;

    public float PercentLeft;

    public float PercentRight = 100f;

    public float PercentTop;

    public float PercentBottom = 100f;

    public float PixelOffsetLeft;

    public float PixelOffsetRight;

    public float PixelOffsetTop;

    public float PixelOffsetBottom;

    public float PixelMarginLeft;

    public float PixelMarginRight;

    public float PixelMarginTop;

    public float PixelMarginBottom;

    public bool AttachLeft;

    public bool AttachRight;

    public bool AttachTop;

    public bool AttachBottom;

    public float VerticalSpacing;

    public float HorizontalSpacing;

    public float VerticalMargin;

    public float HorizontalMargin;

    public AgePivotMode PivotMode;

    /// <summary>
    /// The element takes no hover (roll-over) of the mouse.
    /// </summary>
    public bool NoOverroll;

    /// <summary>
    /// The element and its children take the mouse from what lies below; when false (a panel dragged under the
    /// cursor) their controls take no hover and the mouse stays on what is below.
    /// </summary>
    public bool CoversMouse = true;

    /// <summary>
    /// The element is drawn outside its parent's clip rectangle too.
    /// </summary>
    public bool OverrideClip;

    /// <summary>
    /// The element is drawn turned by TiltAngle (degrees) about its centre.
    /// </summary>
    public bool LocalMatrix;

    public float TiltAngle;

    /// <summary>
    /// The order in which Sort places the children after ChildrenComparer.
    /// </summary>
    public AgeTableSortOrder FirstOrder = AgeTableSortOrder.LeftToRight;

    /// <summary>
    /// Orders the children when Sort is called; none keeps their order.
    /// </summary>
    public IComparer<AgeTransform> ChildrenComparer;

    /// <summary>
    /// Set when the position must be computed again; ApplyDirtyStructure does it.
    /// </summary>
    public bool DirtyPosition;

    /// <summary>
    /// Called for each child of a table with the item of the list it shows and its index.
    /// </summary>
    public delegate void RefreshTableItem<T>(AgeTransform tableItem, T reference, int index);

    /// <summary>
    /// The rectangle relative to the parent.
    /// </summary>
    public Rect Position
    {
        get
        {
            return new Rect(this.X, this.Y, this.Width, this.Height);
        }

        set
        {
            this.X = value.x;
            this.Y = value.y;
            this.Width = value.width;
            this.Height = value.height;
        }
    }

    /// <summary>
    /// The height of the first child (rows of a table are alike), 0 when there is none.
    /// </summary>
    public float ChildHeight
    {
        get
        {
            List<AgeTransform> children = this.GetChildren();
            return children.Count > 0 ? children[0].Height : 0f;
        }
    }

    /// <summary>
    /// The tooltip of this element, made on first use when the element has none.
    /// </summary>
    public AgeTooltip AgeTooltip
    {
        get
        {
            AgeTooltip tooltip = this.GetComponent<AgeTooltip>();
            return tooltip != null ? tooltip : this.gameObject.AddComponent<AgeTooltip>();
        }
    }

    public AgePrimitive AgePrimitive
    {
        get { return this.GetComponent<AgePrimitive>(); }
    }

    public bool HasModifiers
    {
        get { return this.GetComponents<AgeModifier>().Length > 0; }
    }

    /// <summary>
    /// Whether a modifier of this element or of one of its descendants is running.
    /// </summary>
    public bool ModifiersRunning
    {
        get
        {
            foreach (AgeModifier modifier in this.GetComponentsInChildren<AgeModifier>())
            {
                if (modifier.IsRunning)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public List<AgeTransform> GetChildren()
    {
        List<AgeTransform> children = new List<AgeTransform>();
        for (int index = 0; index < this.transform.childCount; index++)
        {
            AgeTransform child = this.transform.GetChild(index).GetComponent<AgeTransform>();
            if (child != null)
            {
                children.Add(child);
            }
        }

        return children;
    }

    /// <summary>
    /// The components T of the children, only of the visible ones when visibleOnly.
    /// </summary>
    public List<T> GetChildren<T>(bool visibleOnly) where T : Component
    {
        List<T> components = new List<T>();
        foreach (AgeTransform child in this.GetChildren())
        {
            T component = child.GetComponent<T>();
            if (component != null && (!visibleOnly || child.Visible))
            {
                components.Add(component);
            }
        }

        return components;
    }

    public AgeTransform GetParent()
    {
        Transform parent = this.transform.parent;
        return parent != null ? parent.GetComponent<AgeTransform>() : null;
    }

    /// <summary>
    /// Makes a child from the prefab (a blank element when there is none), named so, at the end of the children; a
    /// panel made so takes and leaves the game with the panel above it.
    /// </summary>
    public AgeTransform InstanciateChild(Transform prefab, string name)
    {
        GameObject child = prefab != null ? (GameObject)UnityEngine.Object.Instantiate(prefab.gameObject) : new GameObject();
        child.name = name;
        child.transform.parent = this.transform;
        AgeTransform ageTransform = child.GetComponent<AgeTransform>();
        if (ageTransform == null)
        {
            ageTransform = child.AddComponent<AgeTransform>();
        }

        Cyrotor.Unity.Gui.GuiPanel panel = child.GetComponent<Cyrotor.Unity.Gui.GuiPanel>();
        if (panel != null)
        {
            Cyrotor.Unity.Gui.GuiPanel.AdoptSubPanel(this.transform, panel);
        }

        return ageTransform;
    }

    /// <summary>
    /// Makes children from the prefab until there are at least count, named name followed by their index.
    /// </summary>
    public void ReserveChildren(int count, Transform prefab, string name)
    {
        for (int index = this.GetChildren().Count; index < count; index++)
        {
            this.InstanciateChild(prefab, name + index.ToString("D3"));
        }
    }

    /// <summary>
    /// Refreshes the first children from the items of the list, one child an item; with hideUnused the children
    /// that show an item are made visible and opaque and the others hidden and transparent (the default); with arrange the table is arranged
    /// afterwards (by default the refresh or the caller places the children).
    /// </summary>
    public void RefreshChildrenIList<T>(IList<T> items, AgeTransform.RefreshTableItem<T> refresh, bool hideUnused = true, bool arrange = false)
    {
        List<AgeTransform> children = this.GetChildren();
        for (int index = 0; index < children.Count; index++)
        {
            if (index < items.Count)
            {
                if (hideUnused)
                {
                    children[index].Visible = true;
                    children[index].Alpha = 1f;
                }

                refresh(children[index], items[index], index);
            }
            else if (hideUnused)
            {
                children[index].Visible = false;
                children[index].Alpha = 0f;
            }
        }

        if (arrange)
        {
            this.ArrangeChildren();
        }
    }

    public void RefreshChildrenArray<T>(T[] items, AgeTransform.RefreshTableItem<T> refresh, bool hideUnused, bool arrange)
    {
        this.RefreshChildrenIList<T>(items, refresh, hideUnused, arrange);
    }

    /// <summary>
    /// Places the visible children one after another (top to bottom or left to right) from the margin, with the
    /// spacing between them, and grows the table to hold them.
    /// </summary>
    public void ArrangeChildren()
    {
        float along = this.VerticalTable ? this.VerticalMargin : this.HorizontalMargin;
        float across = 0f;
        int placed = 0;
        foreach (AgeTransform child in this.GetChildren())
        {
            if (!child.Visible)
            {
                continue;
            }

            if (placed > 0)
            {
                along += this.VerticalTable ? this.VerticalSpacing : this.HorizontalSpacing;
            }

            if (this.VerticalTable)
            {
                child.X = this.HorizontalMargin;
                child.Y = along;
                along += child.Height;
                across = Mathf.Max(across, child.Width);
            }
            else
            {
                child.X = along;
                child.Y = this.VerticalMargin;
                along += child.Width;
                across = Mathf.Max(across, child.Height);
            }

            placed++;
        }

        if (this.VerticalTable)
        {
            this.Height = Mathf.Max(this.Height, along + this.VerticalMargin);
            this.Width = Mathf.Max(this.Width, across + 2f * this.HorizontalMargin);
        }
        else
        {
            this.Width = Mathf.Max(this.Width, along + this.HorizontalMargin);
            this.Height = Mathf.Max(this.Height, across + 2f * this.VerticalMargin);
        }

        this.DirtyPosition = false;
    }

    public int ComputeVisibleChildren()
    {
        return this.GetChildren().FindAll(child => child.Visible).Count;
    }

    /// <summary>
    /// Orders the children by ChildrenComparer (RightToLeft reverses it).
    /// </summary>
    public void Sort()
    {
        if (this.ChildrenComparer == null)
        {
            return;
        }

        List<AgeTransform> children = this.GetChildren();
        children.Sort(this.ChildrenComparer);
        if (this.FirstOrder == AgeTableSortOrder.RightToLeft)
        {
            children.Reverse();
        }

        foreach (AgeTransform child in children)
        {
            child.transform.parent = null;
            child.transform.parent = this.transform;
        }
    }

    /// <summary>
    /// Arranges the children again when the position is dirty.
    /// </summary>
    public void ApplyDirtyStructure()
    {
        if (this.DirtyPosition)
        {
            this.ArrangeChildren();
        }
    }

    /// <summary>
    /// Computes the size from the parent's where the element is attached to its sides (the percents of the
    /// parent, less the margins), then the offsets.
    /// </summary>
    public void Init()
    {
        AgeTransform parent = this.GetParent();
        if (parent == null)
        {
            return;
        }

        if (this.AttachLeft && this.AttachRight)
        {
            this.X = (parent.Width * this.PercentLeft / 100f) + this.PixelMarginLeft + this.PixelOffsetLeft;
            this.Width = (parent.Width * (this.PercentRight - this.PercentLeft) / 100f) - this.PixelMarginLeft - this.PixelMarginRight;
        }

        if (this.AttachTop && this.AttachBottom)
        {
            this.Y = (parent.Height * this.PercentTop / 100f) + this.PixelMarginTop + this.PixelOffsetTop;
            this.Height = (parent.Height * (this.PercentBottom - this.PercentTop) / 100f) - this.PixelMarginTop - this.PixelMarginBottom;
        }
    }

    /// <summary>
    /// The rectangle on the screen: the position plus the parents' positions.
    /// </summary>
    public void ComputeGlobalPosition(ref Rect globalPosition)
    {
        float x = this.X;
        float y = this.Y;
        for (AgeTransform parent = this.GetParent(); parent != null; parent = parent.GetParent())
        {
            x += parent.X;
            y += parent.Y;
        }

        globalPosition = new Rect(x, y, this.Width, this.Height);
    }

    /// <summary>
    /// The rectangle on the screen where the element is drawn.
    /// </summary>
    public Rect GetRenderedPosition()
    {
        Rect globalPosition = default(Rect);
        this.ComputeGlobalPosition(ref globalPosition);
        return globalPosition;
    }

    public void DestroyAllChildren()
    {
        foreach (AgeTransform child in this.GetChildren())
        {
            child.transform.parent = null;
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Starts the modifiers of this element (of its descendants too when recursive), forward or reversed.
    /// </summary>
    public void StartAllModifiers(bool forward = true, bool recursive = false)
    {
        foreach (AgeModifier modifier in recursive ? this.GetComponentsInChildren<AgeModifier>() : this.GetComponents<AgeModifier>())
        {
            if (forward)
            {
                modifier.StartAnimation();
            }
            else
            {
                modifier.StartAnimationReverse();
            }
        }
    }

    /// <summary>
    /// Stops the modifiers and puts their values back to where they start (forward) or end.
    /// </summary>
    public void ResetAllModifiers(bool forward = true, bool recursive = false)
    {
        foreach (AgeModifier modifier in recursive ? this.GetComponentsInChildren<AgeModifier>() : this.GetComponents<AgeModifier>())
        {
            modifier.Reset();
            if (!forward)
            {
                modifier.Apply(1f);
            }
        }
    }
}
