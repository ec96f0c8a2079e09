/*
 * Sets one effect row's label text: height and text are cleared first, a null description leaves
 * the row empty, and otherwise the text is shown whole or, without line feeds, truncated by
 * AgeUtils.TruncateString with '.' into temp.
 */
using UnityEngine;

using Cyrotor.Unity.Gui.SimulationEffect;

public class GuiEffectItem : MonoBehaviour
{
    #region Editor fields

    public AgePrimitiveLabel Value;

    #endregion

    #region Fields

    private string temp = string.Empty;

    #endregion
    
    #region Methods
    
    public void SetContent(EffectDescription elementDescription, bool allowLineFeed)
    {
        this.Value.AgeTransform.Height = 0;
        this.Value.Text = string.Empty;

        if (elementDescription != null)
        {
            if (allowLineFeed)
            {
                this.Value.Text = elementDescription.ToString();
            }
            else
            {
                AgeUtils.TruncateString(elementDescription.ToString(), this.Value, out temp, '.');
                this.Value.Text = temp;
            }
        }
    }

    #endregion
}
