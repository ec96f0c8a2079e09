/*
 * Holds the optional settings a route search can take: an area that limits the search and extra
 * rules keyed by world position. Both can be changed after construction.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml.Serialization;

[Tag("Pathfinding")]
public class PathfindingWorldContext
    {
        public PathfindingWorldContext(IPathfindingArea searchArea = null, Dictionary<WorldPosition, PathfindingRule> additionalRules = null)
        {
            this.SearchArea = searchArea;
            this.AdditionalRules = additionalRules;
        }

        /// <summary>
        /// Gives the same result as the first constructor called with a null area, so callers can
        /// pass only rules.
        /// </summary>
        public PathfindingWorldContext(Dictionary<WorldPosition, PathfindingRule> additionalRules)
        {
            this.SearchArea = null;
            this.AdditionalRules = additionalRules;
        }

        public IPathfindingArea SearchArea { get; set; }

        public Dictionary<WorldPosition, PathfindingRule> AdditionalRules { get; set; }
    }
