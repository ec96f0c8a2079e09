/*
 * A GUI panel that shows a short warning text and hides itself after 3 seconds. The static Show
 * finds the panel through the GUI service and sets the label text. It then opens the panel, or
 * replays its transform modifiers if it is already visible, and restarts the auto-hide timer. A
 * call that repeats the text already on screen is ignored and does not extend the timer.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class QuickWarningPanel : GuiPanel
{
    public AgePrimitiveLabel WarningLabel;

    private Coroutine autoHideCoroutine;

    public QuickWarningPanel()
    {
    }

    public static void Show(string message)
    {
        IGuiService service = Services.GetService<IGuiService>();
        if (service != null)
        {
            QuickWarningPanel guiPanel = service.GetGuiPanel<QuickWarningPanel>();
            if (guiPanel != null)
            {
                // Repeating the visible text returns early, so the running countdown is not reset.
                if (guiPanel.IsVisible && message == guiPanel.WarningLabel.Text)
                {
                    return;
                }
                guiPanel.WarningLabel.Text = message;
                if (guiPanel.IsVisible)
                {
                    // When the panel is already open, its modifiers are restarted instead of
                    // opening it again.
                    guiPanel.AgeTransform.StartAllModifiers(true, false);
                }
                else
                {
                    guiPanel.Show(new object[0]);
                }
                // Each call stops any earlier auto-hide coroutine and starts a new one,
                // so the newest text stays for its full 3 seconds.
                if (guiPanel.autoHideCoroutine != null)
                {
                    guiPanel.StopCoroutine(guiPanel.autoHideCoroutine);
                }
                guiPanel.autoHideCoroutine = guiPanel.StartCoroutine(guiPanel.AutoHide());
            }
        }
    }

    /// <summary>
    /// Waits 3 seconds of scaled game time, then hides the panel.
    /// </summary>
    private IEnumerator AutoHide()
    {
        yield return new WaitForSeconds(3);
        Hide(false);
    }
}
