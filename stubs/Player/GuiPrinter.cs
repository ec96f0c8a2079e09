// Stand-in for looking at the screen, which no renderer draws here: the Player's --gui option. Each frame in which the
// shown panels of the GUI service change, and at exit, it prints them, each with the texts of its visible labels as
// shown (localized).
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

namespace Player
{
    /// <summary>
    /// Prints the shown panels ("[GUI] EndTurnPanel: 2") whenever they change.
    /// </summary>
    public class GuiPrinter : UnityEngine.MonoBehaviour
    {
        private string shown = string.Empty;

        /// <summary>
        /// Prints the shown panels, each with the texts of its visible labels.
        /// </summary>
        public void Print()
        {
            foreach (Cyrotor.Unity.Gui.GuiPanel panel in GuiPrinter.ShownPanels())
            {
                IEnumerable<string> texts = panel.GetComponentsInChildren<AgePrimitiveLabel>().Where(label => GuiPrinter.IsVisible(label.GetComponent<AgeTransform>(), panel) && !string.IsNullOrEmpty(label.Text)).Select(label => string.Join(" ", label.TextLines));
                Console.WriteLine("[GUI] {0}: {1}", panel.GetType().Name, string.Join(" | ", texts));
            }
        }

        private static List<Cyrotor.Unity.Gui.GuiPanel> ShownPanels()
        {
            IGuiService guiService = Services.GetService<IGuiService>();
            if (guiService == null || !guiService.IsGuiSceneLoaded)
            {
                return new List<Cyrotor.Unity.Gui.GuiPanel>();
            }

            return typeof(global::GuiPanel).Assembly.GetTypes().Select(type => typeof(Cyrotor.Unity.Gui.GuiPanel).IsAssignableFrom(type) ? guiService.GetGuiPanel(type) : null).Where(panel => panel != null && panel.IsVisible).ToList();
        }

        private static bool IsVisible(AgeTransform element, Cyrotor.Unity.Gui.GuiPanel panel)
        {
            for (; element != null && element != panel.AgeTransform; element = element.GetParent())
            {
                if (!element.Visible)
                {
                    return false;
                }
            }

            return true;
        }

        private void Update()
        {
            string shown = string.Join(", ", GuiPrinter.ShownPanels().Select(panel => panel.GetType().Name));
            if (shown != this.shown)
            {
                this.shown = shown;
                Console.WriteLine("[GUI] Shown: {0}", shown);
                this.Print();
            }
        }
    }
}
