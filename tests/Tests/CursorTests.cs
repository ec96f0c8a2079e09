using System.Collections.Generic;
using Cyrotor.Unity.View;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class CursorTests
    {
        [Fact]
        public void ChangedCursorIsActivatedAndAClickReachesItAndSelectsTheTarget()
        {
            EngineLoop.Reset();
            try
            {
                CursorManager manager = new GameObject("CursorManager").AddComponent<CursorManager>();
                ICursorService cursorService = manager;
                List<CursorChangeEventArgs> changes = new List<CursorChangeEventArgs>();
                cursorService.CursorChanged += (sender, e) => changes.Add(e);

                cursorService.ChangeCursor(typeof(ClickCursor), "army");
                ClickCursor cursor = (ClickCursor)cursorService.CurrentCursor;
                Assert.True(cursor.IsActive && cursor.gameObject.activeSelf);
                Assert.Equal(new object[] { "army" }, cursor.Parameters);
                Assert.Single(changes);
                Assert.Same(cursor, changes[0].CurrentCursor);

                global::CursorTarget target = new GameObject("Target").AddComponent<global::CursorTarget>();
                int selectionChanges = 0;
                target.SelectionChanged += (sender, e) => selectionChanges++;
                manager.Click(MouseButton.Left, target);
                Assert.Equal(new[] { "Left:Target" }, cursor.Clicks);
                Assert.True(target.Highlighted && target.Selected);
                Assert.Equal(1, selectionChanges);
                Assert.Same(target, manager.SelectedCursorTargets[0]);

                // A cursor that allows no selection hears the click and selects nothing; the last one is deactivated.
                cursorService.ChangeCursor(typeof(PlacementCursor));
                manager.Select(null);
                manager.Click(MouseButton.Left, target);
                Assert.False(cursor.IsActive || cursor.gameObject.activeSelf);
                Assert.Same(cursor, changes[1].LastCursor);
                Assert.Equal(new[] { "Left:Target" }, ((ClickCursor)cursorService.CurrentCursor).Clicks);
                Assert.False(target.Selected);
                Assert.Equal(2, selectionChanges);

                cursorService.ChangeCursorBack();
                Assert.IsType<ClickCursor>(cursorService.CurrentCursor);
                Assert.Equal(new object[] { "army" }, cursorService.CurrentCursor.Parameters);
            }
            finally
            {
                EngineLoop.Reset();
            }
        }

        private class ClickCursor : Cursor
        {
            public readonly List<string> Clicks = new List<string>();

            protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
            {
                base.OnCursorClick(mouseButton, cursorTargets);
                this.Clicks.Add(mouseButton + ":" + cursorTargets[0].name);
            }
        }

        private class PlacementCursor : ClickCursor
        {
            public PlacementCursor()
            {
                this.AllowSelection = false;
            }
        }
    }
}
