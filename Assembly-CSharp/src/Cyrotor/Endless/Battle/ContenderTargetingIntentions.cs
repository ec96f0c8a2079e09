namespace Cyrotor.Endless.Battle
{
    using System.Collections.Generic;


    /// <summary>
    /// Defines a list of <see cref="UnitTargetingIntention"/> by unit for a specific <see cref="Contender"/>.
    /// </summary>
    public class ContenderTargetingIntentions
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContenderTargetingIntentions"/> class.
        /// </summary>
        public ContenderTargetingIntentions()
        {
            // There is at most one intention per unit GUID; setting it again replaces the earlier
            // one.
            this.UnitTargetingIntentions = new Dictionary<GameEntityGUID, UnitTargetingIntention>();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets a list with the targeting intention for each unit.
        /// </summary>
        public Dictionary<GameEntityGUID, UnitTargetingIntention> UnitTargetingIntentions { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Defines a targeting intention for a unit.
        /// </summary>
        /// <param name="unitGUID">The guid of the unit.</param>
        /// <param name="intention">The intention of that unit.</param>
        public void SetTargetingIntentionForUnit(GameEntityGUID unitGUID, UnitTargetingIntention intention)
        {
            // Adding a new key and overwriting an existing one both end with the given intention
            // stored under unitGUID.
            var unitKey = this.UnitTargetingIntentions.ContainsKey(unitGUID);

            if (!unitKey)
            {
                this.UnitTargetingIntentions.Add(unitGUID, intention);
            }
            else
            {
                this.UnitTargetingIntentions[unitGUID] = intention;
            }
        }

        /// <summary>
        /// Gets the targeting intention of a unit.
        /// </summary>
        /// <param name="unitGUID">The guid of the unit.</param>
        /// <returns>Null if the unit have no targeting intention.</returns>
        public UnitTargetingIntention GetTargetingIntentionByUnit(GameEntityGUID unitGUID)
        {
            // A missing unit gives null instead of the KeyNotFoundException the indexer would
            // throw, so callers must check for null.
            var unitKey = this.UnitTargetingIntentions.ContainsKey(unitGUID);
            if (unitKey)
            {
                return this.UnitTargetingIntentions[unitGUID];
            }

            return null;
        }

        #endregion
    }
}
