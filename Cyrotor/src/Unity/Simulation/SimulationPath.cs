using System.Collections.Generic;
using System.Linq;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// A path that selects simulation objects around a starting object, as tokens separated by '/'.
    /// </summary>
    /// <remarks>
    /// ".." goes to the parents of the objects selected so far, "..." to those objects and all their ancestors. Any
    /// other token is a list of tags separated by ',' (a tag after '!' must be missing) that a selected object must
    /// have: the first such token after the start or after "..", "..." keeps the selected objects that have them, each
    /// next one goes down to their children that have them. So ".../EmpireTypeMajor/ClassResearch,TechnologyX" selects,
    /// from a city, the research object of a major empire above it that holds TechnologyX; and "ClassEmpire/ClassCity"
    /// selects, from an empire, its cities. Tags are those of the object and the global ones (<see cref="SimulationGlobal"/>).
    /// </remarks>
    public class SimulationPath
    {
        private const string Parent = "..";
        private const string Ancestors = "...";

        private readonly string text;
        private readonly string[] tokens;
        private readonly string[][] tags;

        public SimulationPath(string path)
        {
            this.text = path ?? string.Empty;
            this.tokens = this.text.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries).Select(token => token.Trim()).ToArray();
            this.tags = this.tokens.Select(token => token == SimulationPath.Parent || token == SimulationPath.Ancestors ? null : token.Split(',').Select(tag => tag.Trim()).ToArray()).ToArray();
        }

        /// <summary>
        /// Gets the number of tokens.
        /// </summary>
        public int Length
        {
            get { return this.tokens.Length; }
        }

        /// <summary>
        /// Gets a value indicating whether the path only goes down (it has no "..", "..." token).
        /// </summary>
        internal bool IsDownward
        {
            get { return this.tags.All(tagList => tagList != null); }
        }

        /// <summary>
        /// Gets the objects that the path selects from the start object (an empty path selects it).
        /// </summary>
        public SimulationObject[] GetValidatedObjects(SimulationObject start)
        {
            return this.GetValidatedObjects(start, 0);
        }

        public bool IsSimulationObjectValid(SimulationObject simulationObject)
        {
            return this.IsSimulationObjectValid(simulationObject, 0);
        }

        /// <summary>
        /// Tells whether the path, read from the token at startIndex, selects any object from simulationObject.
        /// </summary>
        public bool IsSimulationObjectValid(SimulationObject simulationObject, int startIndex)
        {
            return this.GetValidatedObjects(simulationObject, startIndex).Length > 0;
        }

        /// <summary>
        /// Tells whether tags (with the global tags) meet the tag token at index; a "..", "..." token is met by any.
        /// </summary>
        public bool ValidateTagsAt(Tags tags, int index)
        {
            string[] tagList = this.tags[index];
            if (tagList == null)
            {
                return true;
            }

            for (int tagIndex = 0; tagIndex < tagList.Length; tagIndex++)
            {
                string tag = tagList[tagIndex];
                bool inverted = tag.StartsWith("!");
                if (inverted)
                {
                    tag = tag.Substring(1);
                }

                bool present = (tags != null && tags.Contains(tag)) || SimulationGlobal.HasTag(tag);
                if (present == inverted)
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            return this.text;
        }

        /// <summary>
        /// Gets the first tag of the last token, which names the kind of objects the path ends on; empty if none.
        /// </summary>
        internal string GetScope()
        {
            string[] tagList = this.tags.LastOrDefault(list => list != null);
            return tagList == null ? string.Empty : tagList.FirstOrDefault(tag => !tag.StartsWith("!")) ?? string.Empty;
        }

        private SimulationObject[] GetValidatedObjects(SimulationObject start, int startIndex)
        {
            List<SimulationObject> selected = new List<SimulationObject>();
            if (start != null)
            {
                selected.Add(start);
            }

            bool descend = false;
            for (int index = startIndex; index < this.tokens.Length && selected.Count > 0; index++)
            {
                IEnumerable<SimulationObject> next;
                if (this.tokens[index] == SimulationPath.Parent)
                {
                    next = selected.Select(simulationObject => simulationObject.Parent).Where(parent => parent != null);
                    descend = false;
                }
                else if (this.tokens[index] == SimulationPath.Ancestors)
                {
                    next = selected.SelectMany(SimulationPath.SelfAndAncestors);
                    descend = false;
                }
                else
                {
                    int tokenIndex = index;
                    next = (descend ? selected.SelectMany(simulationObject => simulationObject.Children) : selected).Where(simulationObject => this.ValidateTagsAt(simulationObject.Tags, tokenIndex));
                    descend = true;
                }

                selected = next.Distinct().ToList();
            }

            return selected.ToArray();
        }

        private static IEnumerable<SimulationObject> SelfAndAncestors(SimulationObject simulationObject)
        {
            for (SimulationObject ancestor = simulationObject; ancestor != null; ancestor = ancestor.Parent)
            {
                yield return ancestor;
            }
        }
    }
}
