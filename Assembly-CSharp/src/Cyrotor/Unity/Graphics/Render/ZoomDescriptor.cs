/*
 * Serializable zoom entry: a name, a minimum and a maximum kept as strings, and an optional flag.
 */
using System;

namespace Cyrotor.Unity.Graphics.Render
{
    [Serializable]
    public class ZoomDescriptor
    {
        public string Name;

        public string MinimumValue;

        public string MaximumValue;

        public bool IsOptional;
    }
}
