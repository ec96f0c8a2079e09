/*
 * Refers to a Droplist by name; the only addition to the generic reference is a labelled ToString.
 */
using System;

[Serializable]
public class DroppableReferenceList : DroppableReference<Droplist>
{
	public DroppableReferenceList()
	{
	}

    public override string ToString()
    {
        return string.Format("Droppable List (Name: {0})", this.Name);
    }
}
