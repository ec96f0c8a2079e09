using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// The framework base of the game's empires: a simulation object that holds the empire's agencies, runs the
    /// passes that they register for each game state in dependency order.
    /// </summary>
    public abstract class Empire : SimulationObjectWrapper
    {
        public static readonly StaticString TagEmpireEliminated = "EmpireEliminated";

        private readonly List<Agency> agencies = new List<Agency>();

        private readonly Dictionary<string, List<Pass>> passesByState = new Dictionary<string, List<Pass>>();

        protected Empire()
        {
        }

        /// <summary>
        /// An empire named after its simulation object, in the colour given as 0xRRGGBB.
        /// </summary>
        protected Empire(StaticString name, int color) : base(name)
        {
            this.Color = new UnityEngine.Color(((color >> 16) & 0xFF) / 255f, ((color >> 8) & 0xFF) / 255f, (color & 0xFF) / 255f, 1f);
        }

        /// <summary>
        /// The position of the empire in the game's empires.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The empire's bit in the maps that hold one bit an empire (exploration, visibility).
        /// </summary>
        public virtual int Bits
        {
            get
            {
                return 1 << this.Index;
            }
        }

        public UnityEngine.Color Color { get; protected set; }

        public virtual string LocalizedName
        {
            get
            {
                return base.Name;
            }
        }

        public ReadOnlyCollection<Agency> Agencies
        {
            get
            {
                return this.agencies.AsReadOnly();
            }
        }

        public T GetAgency<T>() where T : Agency
        {
            for (int index = 0; index < this.agencies.Count; index++)
            {
                T agency = this.agencies[index] as T;
                if (agency != null)
                {
                    return agency;
                }
            }

            return null;
        }

        public IEnumerable<SimulationDescriptor> GetDescriptors()
        {
            return base.SimulationObject.DescriptorHolders.Select(holder => holder.Descriptor);
        }

        /// <summary>
        /// Makes the agencies, then initializes them in the order they were added.
        /// </summary>
        public IEnumerator Initialize()
        {
            this.CreateAgencies();
            for (int index = 0; index < this.agencies.Count; index++)
            {
                yield return this.agencies[index].Initialize();
            }
        }

        /// <summary>
        /// Lets the agencies load what they hold once the game is made or loaded.
        /// </summary>
        public IEnumerator LoadGame(Game game)
        {
            for (int index = 0; index < this.agencies.Count; index++)
            {
                yield return this.agencies[index].Load();
            }

            for (int index = 0; index < this.agencies.Count; index++)
            {
                yield return this.agencies[index].LoadGame(game);
            }
        }

        /// <summary>
        /// Registers a pass that the agency runs when DoPasses is called for the state, after the passes of the same
        /// state that it depends on.
        /// </summary>
        public void RegisterPass(string stateName, string passName, Agency.Action action, params string[] dependencies)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            List<Pass> passes;
            if (!this.passesByState.TryGetValue(stateName, out passes))
            {
                passes = new List<Pass>();
                this.passesByState.Add(stateName, passes);
            }

            if (passes.Any(pass => pass.Name == passName))
            {
                throw new InvalidOperationException(string.Format("The pass '{0}' of '{1}' is registered twice.", passName, stateName));
            }

            passes.Add(new Pass(passName, action, dependencies ?? new string[0]));
        }

        /// <summary>
        /// Runs the passes registered for the state one after the other, each after those it depends on (a dependency
        /// that no agency registered is ignored).
        /// </summary>
        public IEnumerator DoPasses(string stateName)
        {
            List<Pass> passes;
            if (!this.passesByState.TryGetValue(stateName, out passes) || passes.Count == 0)
            {
                yield break;
            }

            TopologicalSorter sorter = new TopologicalSorter(passes.Count);
            for (int index = 0; index < passes.Count; index++)
            {
                sorter.AddVertex(index);
            }

            for (int index = 0; index < passes.Count; index++)
            {
                foreach (string dependency in passes[index].Dependencies)
                {
                    int start = passes.FindIndex(pass => pass.Name == dependency);
                    if (start >= 0)
                    {
                        sorter.AddEdge(start, index);
                    }
                }
            }

            Pass[] sorted = sorter.Sort().Select(index => passes[index]).ToArray();
            for (int index = 0; index < sorted.Length; index++)
            {
                IEnumerator pass = sorted[index].Action(stateName, sorted[index].Name);
                if (pass != null)
                {
                    yield return pass;
                }
            }
        }

        /// <summary>
        /// Releases the agencies, last made first.
        /// </summary>
        public void Release()
        {
            for (int index = this.agencies.Count - 1; index >= 0; index--)
            {
                this.agencies[index].Release();
            }

            this.agencies.Clear();
            this.passesByState.Clear();
        }

        protected virtual void CreateAgencies()
        {
        }

        protected void AddAgency(Agency agency)
        {
            if (agency == null)
            {
                throw new ArgumentNullException("agency");
            }

            this.agencies.Add(agency);
        }

        private class Pass
        {
            public Pass(string name, Agency.Action action, string[] dependencies)
            {
                this.Name = name;
                this.Action = action;
                this.Dependencies = dependencies;
            }

            public string Name { get; private set; }

            public Agency.Action Action { get; private set; }

            public string[] Dependencies { get; private set; }
        }
    }
}
