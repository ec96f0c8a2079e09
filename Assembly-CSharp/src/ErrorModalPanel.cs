/*
 * Shows an error message and its stack trace in a modal panel, and gives button callbacks to
 * continue, quit, or copy the details. Show stores both strings through property setters that also
 * fill the labels, then opens the panel. The copy callback later reads those stored strings back,
 * so it reflects whatever the last Show passed in. The text is copied through a TextEditor that is
 * created lazily and reused.
 */
using System;
using System.Text;
using Cyrotor.Unity.Framework;
using UnityEngine;
public class ErrorModalPanel : GuiModalPanel
{
    public AgePrimitiveLabel ErrorMessage;
    public AgeControlScrollView CallStackSW;
    public AgePrimitiveLabel CallStack;
    public AgeControlButton ContinueButton;
    public AgeControlButton ExitButton;
    /// <summary>
    /// Raw strings are kept here so copying does not depend on what the labels hold.
    /// </summary>
    private string stackTrace;
    private string message;
    private TextEditor textEditor;
    private string Message
    {
        get
        {
            return this.message;
        }
        set
        {
            this.message = value;
            this.ErrorMessage.Text = value;
        }
    }
    private string StackTrace
    {
        get
        {
            return this.stackTrace;
        }
        set
        {
            this.stackTrace = value;
            this.CallStack.Text = value;
            this.CallStackSW.ResetUp();
        }
    }
    /// <summary>
    /// Created on first copy and reused afterwards; content is given a GUIContent so its text can
    /// be assigned.
    /// </summary>
    private TextEditor TextEditor
    {
        get
        {
            if (this.textEditor == null)
            {
                this.textEditor = new TextEditor();
                this.textEditor.content = new GUIContent();
            }
            return this.textEditor;
        }
    }
    public void Show(string logMessage, string stackTrace, LogType logType)
    {
        this.Message = logMessage;
        this.StackTrace = stackTrace;
        base.Show(new object[0]);
    }
    public void OnContinueCB(GameObject obj)
    {
        this.Hide(false);
    }
    public void OnCopyToClipBoardCB(GameObject obj)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(this.Message);
        stringBuilder.Append("\n");
        stringBuilder.Append(new string('-', 80));
        stringBuilder.Append("\n");
        stringBuilder.Append(this.StackTrace);
        stringBuilder.Append("\n");
        stringBuilder.Append(new string('-', 80));
        stringBuilder.Append("\n");
        stringBuilder.Append(global::Cyrotor.Unity.Framework.Application.Version.ToString());
        // Runs after all appends, so newlines inside the message and trace become CRLF too; "a\nb"
        // becomes "a\r\nb".
        stringBuilder.Replace("\n", "\r\n");
        this.TextEditor.content.text = stringBuilder.ToString();
        // Copy works on the selection, so everything is selected first.
        this.TextEditor.SelectAll();
        this.TextEditor.Copy();
    }
    public void OnQuitCB(GameObject obj)
    {
        global::Cyrotor.Unity.Framework.Application.Quit();
    }
}
