using System;

namespace Cyrotor.Diagnostics
{
    /// <summary>
    /// The progress of a long task (loading, connecting): its value (0 to 1), its text and its title, which a
    /// loading screen shows. Each new text is logged; Clear ends the task.
    /// </summary>
    public static class Progress
    {
        public static bool IsActive { get; private set; }

        public static float Value { get; private set; }

        public static string Text { get; private set; }

        public static string Title { get; private set; }

        /// <summary>
        /// The first of the extra arguments, when there is one, is the title.
        /// </summary>
        public static void SetProgress(float value, string text, params object[] title)
        {
            string newTitle = title != null && title.Length > 0 && title[0] != null ? title[0].ToString() : Progress.Title;
            if (!Progress.IsActive || text != Progress.Text)
            {
                Diagnostics.Log("[Progress] {0:0%} {1}", System.Math.Max(0f, System.Math.Min(1f, value)), text);
            }

            Progress.IsActive = true;
            Progress.Value = System.Math.Max(0f, System.Math.Min(1f, value));
            Progress.Text = text;
            Progress.Title = newTitle;
        }

        public static void Clear()
        {
            Progress.IsActive = false;
            Progress.Value = 0f;
            Progress.Text = null;
            Progress.Title = null;
        }
    }
}
