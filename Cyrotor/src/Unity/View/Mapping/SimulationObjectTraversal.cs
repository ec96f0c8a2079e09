using System;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View.Mapping.Xml;
using UnityEngine;

namespace Cyrotor.Unity.View.Mapping
{
    /// <summary>
    /// Walks the nodes of a mapping for one simulation object: each node whose condition holds becomes an object
    /// (its prefab instantiated, or a blank object named after it, with the behaviour the prefab names, when the prefab
    /// does not load), placed under the object of its parent node. The first object made is the result; other root
    /// objects go under it.
    /// </summary>
    public class SimulationObjectTraversal
    {
        /// <summary>
        /// The components that a prefab carries beside the behaviour its name names, and that the behaviour reads off
        /// its object: a pawn's animator, interface and animator constraints (a battle unit's pawn too), a unit's
        /// interface constraint, a battle unit's collider and hit resolution, an encounter's and a point of interest's
        /// cursor target.
        /// </summary>
        private static readonly Dictionary<string, string[]> PrefabComponents = new Dictionary<string, string[]>
        {
            { "WorldPawn", new[] { "UnityEngine.Animator", "WorldPawnInterfaceConstraint", "WorldPawnAnimatorConstraint" } },
            { "WorldUnit", new[] { "WorldUnitInterfaceConstraint" } },
            { "WorldBattleUnit", new[] { "WorldUnitInterfaceConstraint", "UnityEngine.Collider", "Alteration_ResolveHit" } },
            { "WorldEncounter", new[] { "EncounterWorldCursorTarget" } },
            { "WorldPointOfInterest", new[] { "PointOfInterestCursorTarget" } },
        };

        public SimulationObject SimulationObject { get; set; }

        public GameObject GameObject { get; private set; }

        public void Traverse(XmlMapping.Node[] nodes, InterpreterContext context)
        {
            this.GameObject = null;
            if (context == null)
            {
                context = new InterpreterContext(this.SimulationObject);
            }
            else if (this.SimulationObject != null)
            {
                context.SimulationObject = this.SimulationObject;
            }
            this.Visit(nodes, null, context);
        }

        private void Visit(XmlMapping.Node[] nodes, Transform parent, InterpreterContext context)
        {
            if (nodes == null)
            {
                return;
            }
            for (int index = 0; index < nodes.Length; index++)
            {
                XmlMapping.Node node = nodes[index];
                if (!this.IsShown(node, context))
                {
                    continue;
                }
                GameObject gameObject = null;
                if (!string.IsNullOrEmpty(node.Prefab))
                {
                    GameObject prefab = Resources.Load(node.Prefab) as GameObject;
                    if (prefab != null)
                    {
                        gameObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
                    }
                }
                if (gameObject == null)
                {
                    gameObject = new GameObject(string.IsNullOrEmpty(node.Name) ? (node.Prefab ?? "Node") : node.Name);
                    SimulationObjectTraversal.AddNamedBehaviour(gameObject, node.Prefab);
                }
                else if (!string.IsNullOrEmpty(node.Name))
                {
                    gameObject.name = node.Name;
                }
                if (this.GameObject == null)
                {
                    this.GameObject = gameObject;
                }
                else
                {
                    gameObject.transform.parent = parent ?? this.GameObject.transform;
                }
                this.Visit(node.Children, gameObject.transform, context);
            }
        }

        /// <summary>
        /// A blank object in place of a prefab that does not load carries the behaviour the prefab's name names
        /// ("Prefabs/World/WorldArmy": WorldArmy), as the prefab would, after the components the prefab carries with it;
        /// the prefabs that the fields of its components name (cityBoundaryPrefab) are blank mesh objects carrying the
        /// behaviour the field's name names (WorldBattleUnitPrefab: WorldBattleUnit).
        /// </summary>
        private static void AddNamedBehaviour(GameObject gameObject, string prefab)
        {
            string name = string.IsNullOrEmpty(prefab) ? null : prefab.Substring(prefab.LastIndexOf('/') + 1);
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = (name == null) ? null : assembly.GetType(name, false);
                if (type != null && !type.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    string[] carried;
                    foreach (string component in SimulationObjectTraversal.PrefabComponents.TryGetValue(name, out carried) ? carried : new string[0])
                    {
                        gameObject.AddComponent(Array.Find(Array.ConvertAll(AppDomain.CurrentDomain.GetAssemblies(), loaded => loaded.GetType(component, false)), found => found != null));
                    }

                    gameObject.AddComponent(type);
                    foreach (Component component in gameObject.GetComponents<Component>())
                    foreach (System.Reflection.FieldInfo field in component.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    {
                        if (field.FieldType == typeof(GameObject) && field.Name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) && field.GetValue(component) == null)
                        {
                            GameObject blank = new GameObject(field.Name);
                            blank.SetActive(false);
                            blank.transform.parent = gameObject.transform;
                            blank.AddComponent<MeshFilter>();
                            blank.AddComponent<MeshRenderer>();
                            SimulationObjectTraversal.AddNamedBehaviour(blank, field.Name.Substring(0, field.Name.Length - "Prefab".Length));
                            field.SetValue(component, blank);
                        }
                    }

                    return;
                }
            }
        }

        private bool IsShown(XmlMapping.Node node, InterpreterContext context)
        {
            if (string.IsNullOrEmpty(node.Condition))
            {
                return true;
            }
            object result = Interpreter.Execute(Interpreter.InfixTransform(node.Condition), context);
            if (result is bool)
            {
                return (bool)result;
            }
            return result != null && Convert.ToSingle(result) != 0f;
        }
    }
}
