// Stands in for the engine's UnityEngine.TextEditor: the editing state of a text field, used to copy text. There is
// no system clipboard here; the copied text is held in the process.
namespace UnityEngine
{
    /// <summary>
    /// The editing state of a text field.
    /// </summary>
    public class TextEditor
    {
        private int selectStart;

        private int selectEnd;

        public GUIContent content { get; set; } = new GUIContent();

        /// <summary>
        /// The text that Copy last put on the clipboard.
        /// </summary>
        internal static string Clipboard { get; private set; } = string.Empty;

        public void SelectAll()
        {
            this.selectStart = 0;
            this.selectEnd = this.content.text.Length;
        }

        /// <summary>
        /// Copies the selected text to the clipboard; nothing when the selection is empty.
        /// </summary>
        public void Copy()
        {
            int start = Mathf.Clamp(System.Math.Min(this.selectStart, this.selectEnd), 0, this.content.text.Length);
            int end = Mathf.Clamp(System.Math.Max(this.selectStart, this.selectEnd), 0, this.content.text.Length);
            if (end > start)
            {
                TextEditor.Clipboard = this.content.text.Substring(start, end - start);
            }
        }
    }
}
