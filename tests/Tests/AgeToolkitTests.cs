/*
 * Tests for a UI toolkit. They build GameObjects with AgeTransform and control components, drive
 * them through EngineLoop, and check the results: table layout, button and toggle callbacks, and
 * an alpha fade. Each test resets EngineLoop before and after its body, so engine state never
 * carries from one test to the next. The private Receiver records every callback, so the tests can
 * check which calls arrived and in what order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one at a time, so these tests never share the engine
    /// loop or AgeManager.Instance concurrently.
    /// </summary>
    [Collection("Engine")]
    public class AgeToolkitTests
    {
        [Fact]
        public void TableIsRefreshedFromAListAndLaidOutOneChildAfterAnother()
        {
            // The reset in finally undoes this test's objects even when an assert throws.
            EngineLoop.Reset();
            try
            {
                AgeTransform table = new GameObject("Table").AddComponent<AgeTransform>();
                table.VerticalSpacing = 2f;
                GameObject prefab = new GameObject("Row");
                prefab.AddComponent<AgeTransform>().Height = 20f;
                prefab.AddComponent<AgePrimitiveLabel>();

                List<string> refreshed = new List<string>();
                // The delegate gets the row, its item and the item's index; the recorded
                // "index:text" pairs check both the order and the number of calls.
                AgeTransform.RefreshTableItem<string> refresh = (item, text, index) =>
                {
                    item.GetComponent<AgePrimitiveLabel>().Text = text;
                    refreshed.Add(index + ":" + text);
                };
                // Three rows are reserved but only two items follow, which leaves one spare row.
                table.ReserveChildren(3, prefab.transform, "Row");
                // The spare third row stays hidden, and the asserts show it adds nothing to the
                // height. Rows are 20 high with spacing 2, so they sit at Y 0 and 22, and the
                // table is 20+2+20 = 42.
                table.RefreshChildrenIList(new List<string> { "a", "b" }, refresh, true, true);

                List<AgeTransform> rows = table.GetChildren();
                Assert.Equal(3, rows.Count);
                Assert.Equal(new[] { "0:a", "1:b" }, refreshed);
                Assert.Equal("b", rows[1].GetComponent<AgePrimitiveLabel>().Text);
                Assert.False(rows[2].Visible);
                Assert.Equal(new[] { 0f, 22f }, new[] { rows[0].Y, rows[1].Y });
                Assert.Equal(42f, table.Height);
                // A single label reading "b" shows that refreshing reuses rows rather than adding
                // new ones.
                Assert.Single(table.GetChildren<AgePrimitiveLabel>(false).FindAll(label => label.Text == "b"));

                refreshed.Clear();
                // Reserving three again keeps the count at three, so existing rows are not
                // duplicated.
                table.ReserveChildren(3, prefab.transform, "Row");
                table.RefreshChildrenIList(new List<string> { "c", "d", "e" }, refresh, true, true);
                Assert.Equal(3, table.GetChildren().Count);
                Assert.Equal(new[] { "0:c", "1:d", "2:e" }, refreshed);
                // rows still refers to the same objects, so the third row is now shown at 22+2+20
                // = 44.
                Assert.True(rows[2].Visible);
                Assert.Equal(44f, rows[2].Y);
            }
            finally
            {
                EngineLoop.Reset();
            }
        }

        [Fact]
        public void ButtonActivationSendsItsMethodToItsObjectWithItsData()
        {
            EngineLoop.Reset();
            try
            {
                Receiver receiver = new GameObject("Panel").AddComponent<Receiver>();
                GameObject buttonObject = new GameObject("Button");
                buttonObject.AddComponent<AgeTransform>();
                AgeControlButton button = buttonObject.AddComponent<AgeControlButton>();
                button.OnActivateMethod = "OnClickCB";
                button.OnActivateObject = receiver.gameObject;
                button.OnActivateData = "2";

                // Click calls OnActivateMethod by name on OnActivateObject. The receiver then
                // reads OnActivateData back from the button it is passed.
                button.Click();
                Assert.Equal(new[] { "2" }, receiver.Received);
                Assert.Same(button, AgeManager.Instance.FocusedControl);

                // The panel gains an AgeTransform and becomes the button's parent. Disabling it
                // then stops the second click from reaching the receiver, so one entry remains.
                AgeTransform panelTransform = receiver.gameObject.AddComponent<AgeTransform>();
                buttonObject.transform.parent = receiver.transform;
                panelTransform.Enable = false;
                button.Click();
                Assert.Single(receiver.Received);
            }
            finally
            {
                EngineLoop.Reset();
            }
        }

        [Fact]
        public void ToggleClickSwitchesItsStateAndSendsItsMethod()
        {
            EngineLoop.Reset();
            try
            {
                Receiver receiver = new GameObject("Panel").AddComponent<Receiver>();
                GameObject toggleObject = new GameObject("Toggle");
                toggleObject.AddComponent<AgeTransform>();
                AgeControlToggle toggle = toggleObject.AddComponent<AgeControlToggle>();
                toggle.OnSwitchMethod = "OnSwitchCB";
                toggle.OnSwitchObject = receiver.gameObject;
                toggle.OnSwitchData = "Aggressive";

                // Each click flips State before the callback runs, so the receiver sees the new
                // value.
                toggle.Click();
                Assert.True(toggle.State);
                toggle.Click();
                Assert.False(toggle.State);
                Assert.Equal(new[] { "Aggressive:True", "Aggressive:False" }, receiver.Received);

                // Setting State directly changes it without invoking the switch callback.
                toggle.State = true;
                Assert.Equal(2, receiver.Received.Count);
            }
            finally
            {
                EngineLoop.Reset();
            }
        }

        [Fact]
        public void AlphaModifierRunsOverFramesToItsEndAndBack()
        {
            EngineLoop.Reset();
            try
            {
                GameObject panel = new GameObject("Panel");
                AgeTransform panelTransform = panel.AddComponent<AgeTransform>();
                AgeModifierAlpha fade = panel.AddComponent<AgeModifierAlpha>();
                fade.StartAlpha = 0f;
                fade.EndAlpha = 1f;
                fade.Duration = 0.5f;
                EngineLoop.Update();

                panelTransform.StartAllModifiers();
                Assert.Equal(0f, panelTransform.Alpha);
                // InRange allows for frame timing, since the exact alpha after six frames depends
                // on frame length.
                EngineLoop.Run(6);
                Assert.True(panelTransform.ModifiersRunning);
                Assert.InRange(panelTransform.Alpha, 0.3f, 0.5f);
                // Sixteen frames in total reach the end, after which the alpha rests at EndAlpha.
                EngineLoop.Run(10);
                Assert.False(panelTransform.ModifiersRunning);
                Assert.Equal(1f, panelTransform.Alpha);

                // With these arguments the fade runs back from the end to StartAlpha.
                panelTransform.StartAllModifiers(false, false);
                EngineLoop.Run(16);
                Assert.Equal(0f, panelTransform.Alpha);
            }
            finally
            {
                EngineLoop.Reset();
            }
        }

        /// <summary>
        /// The callbacks are private and found by the name strings set on the controls, so renaming
        /// them breaks delivery.
        /// </summary>
        private class Receiver : MonoBehaviour
        {
            public readonly List<string> Received = new List<string>();

            private void OnClickCB(GameObject button)
            {
                this.Received.Add(button.GetComponent<AgeControlButton>().OnActivateData);
            }

            private void OnSwitchCB(GameObject toggle)
            {
                AgeControlToggle component = toggle.GetComponent<AgeControlToggle>();
                this.Received.Add(component.OnSwitchData + ":" + component.State);
            }
        }
    }
}
