/*
 * Turns the scores of a city's agents into a whole-number split of its population over five
 * outputs, plus a set of production weights, and posts both on the AI player's blackboard.
 * Initialize caches the resource layer that owns the agent groups, registers CreateLocalNeeds as a
 * pass, sizes the arrays to the name lists and posts the city's message. When the city's
 * administration speciality changes, the matching city state's agent modifiers are applied to the
 * city's agent group.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;


    public class AILayer_AmasCity : AILayer
    {
        /// <summary>
        /// Order matters: index i of populationRepartition and idealPopulationRepartition belongs
        /// to the agent at index i here.
        /// </summary>
        public static StaticString[] PopulationAgentNames = new StaticString[]
            {
                 "FoodPopulation",
                 "IndustryPopulation",
                 "DustPopulation",
                 "SciencePopulation",
                 "CityPointPopulation",
            };

        /// <summary>
        /// Index i of productionWeight belongs to the agent at index i here.
        /// </summary>
        public static StaticString[] ProductionAgentNames = new StaticString[]
            {
                 "PopulationReferenceTurnCount",
                 "IndustryReferenceTurnCount",
                 "TechnologyReferenceTurnCount",
                 "MoneyReferenceRatio",
                 "NetEmpirePrestige",
            };

        #region Fields
        private AIEntity_City aiEntityCity;
        private float[] idealPopulationRepartition;
        private float[] populationRepartition;
        private float[] productionWeight;
        private AILayer_ResourceAmas aiLayerResourceAmas;
        #endregion Fields

        #region Properties
        public ulong AmasCityDataMessageID { get; private set; }

        protected Empire Empire
        {
            get
            {
                if (base.AIEntity == null)
                {
                    return null;
                }

                return base.AIEntity.Empire;
            }
        }
        #endregion Properties

        #region AILayer Members
        public override System.Collections.IEnumerator Initialize(AIEntity aiEntity)
        {
            yield return base.Initialize(aiEntity);

            this.aiEntityCity = aiEntity as AIEntity_City;

            // The agent groups live in the player's Amas entity, so its resource layer is cached
            // for every later lookup.
            AIEntity amasEntity = this.AIEntity.AIPlayer.GetEntity<AIEntity_Amas>();
            this.aiLayerResourceAmas = amasEntity.GetLayer<AILayer_ResourceAmas>();
            
            this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "LayerAmasCity_CreateLocalNeedsPass", this.CreateLocalNeeds);

            this.idealPopulationRepartition = new float[PopulationAgentNames.Length];
            this.populationRepartition = new float[PopulationAgentNames.Length];
            this.productionWeight = new float[ProductionAgentNames.Length];

            aiEntityCity.City.AdministrationSpecialityChange += City_AdministrationSpecialityChange;

            // The ID is kept so that CreateLocalNeeds can update this same message on each pass.
            this.AmasCityDataMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(new AmasCityDataMessage(aiEntityCity.City.GUID));
        }

        public override void Release()
        {
            base.Release();

            if (this.aiEntityCity != null && this.aiEntityCity.City != null)
            {
                aiEntityCity.City.AdministrationSpecialityChange -= City_AdministrationSpecialityChange;
            }

            this.idealPopulationRepartition = null;
            this.populationRepartition = null;
            this.productionWeight = null;
            this.aiEntityCity = null;
            this.aiLayerResourceAmas = null;
        }

        public void City_AdministrationSpecialityChange(object sender, System.EventArgs e)
        {
            // Specialities that have no entry in the city-state table are ignored.
            if (StaticString.IsNullOrEmpty(aiEntityCity.City.AdministrationSpeciality) || !aiEntityCity.AiCityStateDatabase.ContainsKey(aiEntityCity.City.AdministrationSpeciality))
            {
                return;
            }

            var cityAIState = aiEntityCity.AiCityStateDatabase.GetValue(aiEntityCity.City.AdministrationSpeciality);
            if (cityAIState.IsAmasRequired)
            {
                City city = aiEntityCity.City;
                var cityUnitGroup = aiLayerResourceAmas.GetCityAgentGroup(city);
                if (cityUnitGroup != null)
                {
                    // Only states flagged IsAmasRequired change the agent group, and the whole
                    // AgentModifiers array is handed to the resource layer.
                    aiLayerResourceAmas.ApplyAgentModifier(cityUnitGroup, cityAIState.AgentModifiers);
                }
            }
        }

        protected override void CreateLocalNeeds(StaticString context, StaticString pass)
        {
            base.CreateLocalNeeds(context, pass);
            City city = aiEntityCity.City;
            AgentGroup cityAmasUnitGroup = aiLayerResourceAmas.GetCityAgentGroup(city);

            float cityPopulation = aiEntityCity.City.GetPropertyValue(SimulationProperties.Population);
            // Each enabled agent's value is divided by the sum of the enabled values and scaled to
            // the population, while missing or disabled agents get zero. When the city has no
            // agent group, the split from the previous pass is kept; when no agent scores, there is
            // no split to post.
            if (cityAmasUnitGroup != null)
            {
                float decreasingAgentValueSum = 0;
                for (int i = 0; i < PopulationAgentNames.Length; i++)
                {
                    StaticString agentName = PopulationAgentNames[i];
                    var agent = cityAmasUnitGroup.GetAgent(agentName) as SimulationNormalizedAgent;
                    if (agent == null || !agent.Enable)
                    {
                        populationRepartition[i] = 0;
                        idealPopulationRepartition[i] = 0;
                        continue;
                    }

                    idealPopulationRepartition[i] = agent.Value;
                    decreasingAgentValueSum += agent.Value;
                }

                if (decreasingAgentValueSum <= 0)
                {
                    return;
                }

                for (int i = 0; i < idealPopulationRepartition.Length; i++)
                {
                    idealPopulationRepartition[i] = ((idealPopulationRepartition[i] / decreasingAgentValueSum) * cityPopulation);
                    populationRepartition[i] = (float)Math.Floor(idealPopulationRepartition[i]);
                }
            }

            float[] errors = new float[populationRepartition.Length];
            int currentPop = 0;
            for (int i = 0; i < populationRepartition.Length; i++)
            {
                // This is the fraction lost by flooring, and it ranks which entries receive the
                // leftover people.
                errors[i] = Math.Max(0, idealPopulationRepartition[i] - populationRepartition[i]);
                currentPop += (int)populationRepartition[i];
            }

            int emptyPop = (int)Math.Max(0, cityPopulation - currentPop);
            // Largest-remainder rounding: each leftover person goes to the highest remaining
            // fraction, which is then set to -1 so that no index gains more than one. Example:
            // population 7 with values 0.5, 0.3 and 0.2 gives 3.5, 2.1 and 1.4, which floor to 3,
            // 2 and 1. That leaves one person, so index 0 rises to 4. The loop runs at most
            // emptyPop times, and an iteration that finds no positive fraction assigns nobody.
            for (int i = emptyPop; emptyPop > 0 && i > 0; i--)
            {
                int indexToIncrease = GetIndexMaxValue(errors);
                if (indexToIncrease >= 0 && errors[indexToIncrease] != 0)
                {
                    populationRepartition[indexToIncrease]++;
                    errors[indexToIncrease] = -1;
                    emptyPop--;
                }
            }

            AgentGroup amas = aiLayerResourceAmas.Amas;
            if (amas != null && cityAmasUnitGroup != null)
            {
                // Each weight is read from the empire-wide Amas group first and falls back to the
                // city group, taking the agent's highest criticity intensity. Missing or disabled
                // agents weigh zero, and the previous weights stay if either group is null.
                for (int i = 0; i < ProductionAgentNames.Length; i++)
                {
                    StaticString agentName = ProductionAgentNames[i];
                    Agent agent = amas.GetAgent(agentName);
                    if (agent == null)
                    {
                        agent = cityAmasUnitGroup.GetAgent(agentName);
                    }

                    if (agent == null || !agent.Enable)
                    {
                        productionWeight[i] = 0;
                        continue;
                    }

                    productionWeight[i] = agent.CriticityMax.Intensity;
                }
            }

            // If the stored ID no longer finds a message, a new one is posted and its ID replaces
            // the stored one.
            var amasCityMessage = this.AIEntity.AIPlayer.Blackboard.GetMessage(AmasCityDataMessageID) as AmasCityDataMessage;
            if (amasCityMessage == null)
            {
                amasCityMessage = new AmasCityDataMessage(city.GUID);
                AmasCityDataMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(amasCityMessage);
            }
            // TimeOut is reset to one on every pass. The arrays are passed by reference, so the
            // message also sees this layer's later writes to them.
            amasCityMessage.TimeOut = 1;
            amasCityMessage.PopulationRepartitions = populationRepartition;
            amasCityMessage.ProductionWeights = productionWeight;
        }

        /// <summary>
        /// Returns the index of the first strictly largest value above zero, or -1 when no value is
        /// positive. Entries marked -1 or zero are therefore never picked, and ties go to the lower
        /// index.
        /// </summary>
        private int GetIndexMaxValue(float[] array)
        {
            int result = -1;
            float maxValue = 0;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] > maxValue)
                {
                    maxValue = array[i];
                    result = i;
                }
            }
            return result;
        }
        #endregion AILayer Members
    }
