/*
 * SimpleCondition checks a DefCon context against the condition's Name. For numeric counts, it
 * tests a range with an exclusive lower and inclusive upper limit. For presence or exploration
 * flags, it compares them with IsTrue. Any other Name passes. ToString renders the condition for
 * display.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;

    public class SimpleCondition : ICondition
    {
        #region Constructors and Destructors
        public SimpleCondition() {
        // The default limits span the whole float range, so a count check with no limits set
        // always passes.
        this.LimitMax = Single.MaxValue;
        this.LimitMin = Single.MinValue;
        }
        #endregion

        #region Properties
        [XmlAttribute]
        public float LimitMin { get; private set; }

        [XmlAttribute]
        public float LimitMax { get; private set; }

        [XmlAttribute]
        public bool IsTrue { get; private set; }
        #endregion

        #region ICondition
        public override bool Check(AILayer_Defcon.DefConContext context)
        {
            switch(this.XmlSerializableName)
            {
                case "ColonizedNeighbours":
                // LimitMin is exclusive and LimitMax inclusive. With limits 1 and 3, the counts 2
                // and 3 pass and 1 fails.
                return context.NumberOfColonizedNeighbours > LimitMin && context.NumberOfColonizedNeighbours <= LimitMax;
                
                case "DestroyedVillages":
                return context.NumberOfDestroyedVillages > LimitMin && context.NumberOfDestroyedVillages <= LimitMax;
                
                case "IsPlayerCityInRegion":
                return context.IsPlayerCityPresent == this.IsTrue;
                
                case "IsRegionExplored":
                return context.IsRegionExplored == this.IsTrue;

                case "IsPlayerArmyInRegion":
                return context.IsPlayerArmyPresent == this.IsTrue;

                default:
                break;
            }

            // Unrecognised names fall through to true, so they never block.
            return true;
        }

        public override bool Check(AILayer_Defcon.DefConContext context, InterpreterContext interpreterContext)
        {
            // The interpreter context is required here only to be non-null. After that it is
            // ignored and the simple check runs.
            if (interpreterContext == null)
            {
                throw new System.ArgumentNullException("interpreter context");
            }
            return this.Check(context);
        }
        #endregion

        public override string ToString()
        {
            string result = string.Empty;

            // Only one line is produced. A set LimitMax wins over LimitMin, so a condition with
            // both limits shows just its upper bound.
            if (LimitMax != Single.MaxValue)
            {
                result += this.XmlSerializableName + " <= " + this.LimitMax + '\n';
            }
            else if (LimitMin != Single.MinValue)
            {
                result += this.XmlSerializableName + " > " + this.LimitMin + '\n';
            }
            else
            {
                result += this.XmlSerializableName + " is " + this.IsTrue.ToString() + '\n';
            }
            return result;
        }
    }
