using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The tooltip service's base: gives itself under each tooltip service interface it implements and
    /// follows the loading of the GUI scene. When the scene loads, it makes the tooltip of each class that
    /// Gui/Tooltips.xml of the data describes: one section (a GuiPanelFeature) per child element of the class,
    /// which names the section's behaviour; the section reads the element's own children as its description.
    /// A tooltip shows its sections with its content and context; the control under the mouse shows the
    /// tooltip of its element or of the nearest parent element whose tooltip has a class.
    /// </summary>
    public class GuiTooltipManager : Manager, IGuiTooltipService
    {
        private readonly Dictionary<string, List<GuiPanelFeature>> tooltips = new Dictionary<string, List<GuiPanelFeature>>();

        private List<GuiPanelFeature> shownFeatures = new List<GuiPanelFeature>();

        private AgeControl hoveredControl;

        private IGameService gameService;

        protected IGuiService GuiService { get; private set; }

        public void ShowTooltip(StaticString tooltipClass, string content, object context, AgeTransform anchor, AgeTooltipAnchorMode anchorMode, float delay, bool instant)
        {
            this.HideFeatures();
            List<GuiPanelFeature> features;
            if (!StaticString.IsNullOrEmpty(tooltipClass) && this.tooltips.TryGetValue(tooltipClass, out features))
            {
                this.shownFeatures = features;
                foreach (GuiPanelFeature feature in features)
                {
                    feature.Show(content, context);
                    feature.Enable();
                }

                // The sections lie one under the other, each as high as its content made it.
                if (features.Count > 0)
                {
                    features[0].AgeTransform.GetParent().ArrangeChildren();
                }
            }
        }

        public void HideTooltip()
        {
            this.HideFeatures();
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddServices(this, typeof(IGuiTooltipService));
            this.StartCoroutine(this.BindGuiService());
        }

        protected virtual void OnGuiSceneLoaded()
        {
            if (this.tooltips.Count == 0)
            {
                this.StartCoroutine(this.LoadTooltips());
            }
        }

        protected virtual void OnGuiSceneUnloaded()
        {
        }

        /// <summary>
        /// A change of the control under the mouse shows its tooltip, or hides the one shown.
        /// </summary>
        protected virtual void Update()
        {
            AgeControl control = AgeManager.IsMouseCovered ? AgeManager.Instance.ActiveControl : null;
            if (control == this.hoveredControl)
            {
                return;
            }

            this.hoveredControl = control;
            AgeTooltip tooltip = null;
            for (AgeTransform element = control != null ? control.AgeTransform : null; element != null && tooltip == null; element = element.GetParent())
            {
                tooltip = element.GetComponent<AgeTooltip>();
                if (tooltip != null && string.IsNullOrEmpty(tooltip.Class))
                {
                    tooltip = null;
                }
            }

            if (tooltip != null)
            {
                this.ShowTooltip(tooltip.Class, tooltip.Content, tooltip.ClientData, tooltip.Anchor, tooltip.AnchorMode, 0f, false);
            }
            else
            {
                this.HideTooltip();
            }
        }

        private void HideFeatures()
        {
            foreach (GuiPanelFeature feature in this.shownFeatures)
            {
                feature.Hide(true);
            }

            this.shownFeatures = new List<GuiPanelFeature>();
        }

        /// <summary>
        /// Makes the sections of each tooltip class of the data (as the GUI scene makes its panels), hands each its
        /// description, loads them once they are initialized, and hands them the game.
        /// </summary>
        private IEnumerator LoadTooltips()
        {
            string path = System.IO.Path.Combine(UnityEngine.Application.dataPath, System.IO.Path.Combine("Gui", "Tooltips.xml"));
            if (!File.Exists(path))
            {
                yield break;
            }

            XmlDocument document = new XmlDocument();
            document.Load(path);
            Transform prefabs = new GameObject("Prefabs").transform;
            prefabs.parent = this.transform;
            prefabs.gameObject.SetActive(false);
            List<GuiPanelFeature> all = new List<GuiPanelFeature>();
            foreach (XmlElement description in document.DocumentElement.SelectNodes("Tooltip"))
            {
                string tooltipClass = description.GetAttribute("Class");
                Transform root = new GameObject(tooltipClass).AddComponent<AgeTransform>().transform;
                root.parent = this.transform;
                List<GuiPanelFeature> features = new List<GuiPanelFeature>();
                foreach (XmlElement featureDescription in description.SelectNodes("*"))
                {
                    Type type = GuiScene.FindBehaviour(featureDescription.Name);
                    if (type == null || !typeof(GuiPanelFeature).IsAssignableFrom(type))
                    {
                        Diagnostics.Diagnostics.LogError("[GuiTooltipManager] The tooltip '{0}' names no section '{1}'.", tooltipClass, featureDescription.Name);
                        continue;
                    }

                    GuiPanelFeature feature = (GuiPanelFeature)GuiScene.CreatePanel(type, root, prefabs);
                    feature.GuiService = this.GuiService;
                    feature.DeserializeFeatureDescriptions(featureDescription);
                    features.Add(feature);
                }

                this.tooltips[tooltipClass] = features;
                all.AddRange(features);
            }

            while (!all.TrueForAll(feature => feature.HasBeenInitialized))
            {
                yield return null;
            }

            all.ForEach(feature => feature.Load());
            yield return this.BindService<IGameService>(service => this.gameService = service);
            this.gameService.GameChange += this.GameService_GameChange;
            if (this.gameService.Game != null)
            {
                all.ForEach(feature => feature.LoadGame(this.gameService.Game));
            }
        }

        private void GameService_GameChange(object sender, GameChangeEventArgs e)
        {
            this.HideTooltip();
            foreach (List<GuiPanelFeature> features in this.tooltips.Values)
            {
                foreach (GuiPanelFeature feature in features)
                {
                    if (e.Action == GameChangeAction.Set)
                    {
                        feature.LoadGame(e.Game);
                    }
                    else
                    {
                        feature.UnloadGame(e.Game);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the GUI scene once the GUI service is there, without holding up the start.
        /// </summary>
        private IEnumerator BindGuiService()
        {
            yield return this.BindService<IGuiService>(service => this.GuiService = service);
            this.GuiService.GuiSceneStateChange += this.GuiService_GuiSceneStateChange;
            if (this.GuiService.IsGuiSceneLoaded)
            {
                this.OnGuiSceneLoaded();
            }
        }

        private void GuiService_GuiSceneStateChange(object sender, EventArgs e)
        {
            if (this.GuiService.IsGuiSceneLoaded)
            {
                this.OnGuiSceneLoaded();
            }
            else
            {
                this.OnGuiSceneUnloaded();
            }
        }
    }
}
