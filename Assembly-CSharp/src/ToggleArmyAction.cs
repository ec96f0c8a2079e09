/*
 * Army action base that adds an IsActive query for toggled states; by default no army is ever
 * active.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

    public class ToggleArmyAction : ArmyAction
    {
        #region Constructors

        public ToggleArmyAction()
            : base()
        { }

        #endregion

        #region ToggleArmyAction

        public virtual bool IsActive(Army army)
        {
            return false;
        }

        #endregion
    }
