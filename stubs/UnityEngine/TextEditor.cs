// Stands in for the engine's UnityEngine.TextEditor: the editing state of a text field, used to copy text. There is
// no system clipboard here; the copied text is held in the process.
namespace UnityEngine
{
    /// <summary>
    /// The editing state of a text field.
    /// </summary>
    public class TextEditor
    {
        private string selection = string.Empty;

        public GUIContent content { get; set; } = new GUIContent();

        /// <summary>
        /// The text that Copy last put on the clipboard.
        /// </summary>
        internal static string Clipboard { get; private set; } = string.Empty;

        public void SelectAll()
        {
            this.selection = this.content.text;
        }

        /// <summary>
        /// Copies the selected text to the clipboard; nothing when the selection is empty.
        /// </summary>
        public void Copy()
        {
            if (this.selection.Length > 0)
            {
                TextEditor.Clipboard = this.selection;
            }
        }
    }
}
