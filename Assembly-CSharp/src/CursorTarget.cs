/*
 * Cursor target whose tooltip class, content and context are read straight from public fields,
 * which subclasses or inspectors fill in. OnDestroy resets them to empty strings and self.
 */
using System;
using Cyrotor;
using Cyrotor.Unity;

public class CursorTarget : global::Cyrotor.Unity.View.CursorTarget
{
    public object EditableTooltipContext;
    public string EditableTooltipClass = String.Empty;
    public string EditableTooltipContent = String.Empty;

    public override StaticString TooltipClass
    {
        // The string field is converted to a StaticString on each read.
        get { return (StaticString)EditableTooltipClass; }
    }

    public override string TooltipContent
    {
        get { return this.EditableTooltipContent; }
    }

    public override object TooltipContext
    {
        get { return this.EditableTooltipContext; }
    }

    protected virtual void OnDestroy()
    {
        EditableTooltipClass = String.Empty;
        EditableTooltipContent = String.Empty;
        // The context ends up as the component itself, not null.
        EditableTooltipContext = this;
    }
}
