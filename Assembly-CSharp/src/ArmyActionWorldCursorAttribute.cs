/*
 * Attribute that stores the cursor type passed to its constructor and returns it from the
 * overridden Type property.
 */
using System;

    public class ArmyActionWorldCursorAttribute : WorldPlacementCursorAttribute
    {
        private Type cursorType;

        public ArmyActionWorldCursorAttribute(Type type)
        {
            this.cursorType = type;
        }

        public override Type Type { get { return this.cursorType; } }
    }
