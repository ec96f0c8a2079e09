using System.Xml;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A section of a tooltip (title, image, effects...), known by its InternalName. It is shown with the
    /// name of what it describes (content) and the object it describes (context).
    /// </summary>
    public class GuiPanelFeature : GuiPanel
    {
        protected StaticString content;

        protected object context;

        public virtual StaticString InternalName { get; protected set; }

        /// <summary>
        /// Shows the feature: the first parameter is its content, the second its context.
        /// </summary>
        public override void Show(params object[] parameters)
        {
            this.Bind(parameters);
            base.Show(parameters);
        }

        public override void Refresh(params object[] parameters)
        {
            this.Bind(parameters);
            base.Refresh(parameters);
        }

        /// <summary>
        /// The feature takes part in its tooltip (its transform is enabled).
        /// </summary>
        public void Enable()
        {
            if (this.AgeTransform != null)
            {
                this.AgeTransform.Enable = true;
            }
        }

        /// <summary>
        /// Reads one element of the feature's description in the tooltip's data; the base reads none of its own.
        /// </summary>
        protected virtual void DeserializeFeatureDescription(XmlElement featureDescription)
        {
        }

        /// <summary>
        /// Reads the feature's element in the tooltip data: each of its child elements in turn.
        /// </summary>
        internal void DeserializeFeatureDescriptions(XmlElement feature)
        {
            foreach (XmlNode node in feature.ChildNodes)
            {
                if (node is XmlElement)
                {
                    this.DeserializeFeatureDescription((XmlElement)node);
                }
            }
        }

        private void Bind(object[] parameters)
        {
            if (parameters != null && parameters.Length > 0)
            {
                this.content = parameters[0] as StaticString ?? (parameters[0] == null ? null : parameters[0].ToString());
                this.context = parameters.Length > 1 ? parameters[1] : null;
            }
        }
    }
}
