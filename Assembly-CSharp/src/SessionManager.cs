/// <summary>
/// Session manager that creates the game's own Session class and holds a fixed order-lag
/// preference.
/// </summary>
public class SessionManager : Cyrotor.Unity.Session.SessionManager
{
    #region Constructors and Destructors

    public SessionManager()
    {
        // Tells the base manager which session type to create.
        this.SessionClass = typeof(Session);
    }

    #endregion

    public abstract class Preferences
    {
        #region Static Fields

        /// <summary>
        /// Order execution lag in second.
        /// </summary>
        private static float orderLagInSecond = 0.2f;

        #endregion

        #region Constructors and Destructors

        protected Preferences()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Read-only, and nothing in this class writes the field, so it reads 0.2.
        /// </summary>
        public static float OrderExecutionLagInSecond
        {
            get
            {
                return Preferences.orderLagInSecond;
            }
        }

        #endregion
    }
}
