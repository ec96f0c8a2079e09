/*
 * Pairs a ZoomDescriptor with float bounds that stay settable after construction.
 */
namespace Cyrotor.Unity.Graphics.Render
{
    public class NormalizedDeZoomDescriptor
    {
        /// <summary>
        /// The maximum comes before the minimum here, the reverse of the property order.
        /// </summary>
        public NormalizedDeZoomDescriptor(ZoomDescriptor zoomDescriptor, float maximumNormalizedDeZoom, float minimumNormalizedDeZoom)
        {
            this.ZoomDescriptor = zoomDescriptor;
            this.MinimumValue = minimumNormalizedDeZoom;
            this.MaximumValue = maximumNormalizedDeZoom;
        }

        public ZoomDescriptor ZoomDescriptor { get; private set; }

        public float MaximumValue { get; set; }

        public float MinimumValue { get; set; }
    }
}
