/*
 * Holds the label that shows one line of a quest step's reward table.
 */
using UnityEngine;

public class QuestRewardLine : MonoBehaviour
{
   #region Public Variables

   public AgePrimitiveLabel ContentLabel;
   #endregion
}
