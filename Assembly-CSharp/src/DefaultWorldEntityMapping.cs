/// <summary>
/// Builds GameObjects from XML mapping definitions that a database stores by name. Both Instantiate
/// overloads look the name up and hand the mapping's nodes to one shared traversal, together with
/// an optional simulation object and interpreter context. They return the GameObject the traversal
/// produced, or null. The entity overload first fills in a missing name and context from the
/// entity: through IWorldEntityMappingOverride when it is implemented, otherwise, for a simulation
/// object wrapper, from its "Class" descriptor. Because the traversal is reused, its
/// SimulationObject is set before every Traverse and its result is read right after.
/// </summary>
public class DefaultWorldEntityMapping : WorldViewTechniqueAncillary, Cyrotor.Unity.Framework.IService, IWorldEntityMappingService {
    private Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.View.Mapping.Xml.XmlMapping> xmlMappingDatabase;
    private Cyrotor.Unity.View.Mapping.SimulationObjectTraversal traversal;
    public DefaultWorldEntityMapping() {
    }
    public override System.Collections.IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer) {
        yield return base.BindServices(serviceContainer);
        xmlMappingDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<Cyrotor.Unity.View.Mapping.Xml.XmlMapping>(false);
        traversal = new Cyrotor.Unity.View.Mapping.SimulationObjectTraversal();
        serviceContainer.AddService<IWorldEntityMappingService>((IWorldEntityMappingService)this);
    }
    public UnityEngine.GameObject Instantiate(string mappingName, Cyrotor.Unity.Simulation.SimulationObject simulationObject = null, Cyrotor.Unity.Simulation.Advanced.InterpreterContext context = null) {
        Cyrotor.Unity.View.Mapping.Xml.XmlMapping xmlMapping = null;
        if (xmlMappingDatabase.TryGetValue((Cyrotor.StaticString)mappingName, out xmlMapping)) {
            traversal.SimulationObject = simulationObject;
            traversal.Traverse(xmlMapping.Nodes, context);
            // The Unity null comparison also treats a destroyed object as missing, so null is
            // returned instead of a dead object.
            if ((UnityEngine.Object)null != (UnityEngine.Object)traversal.GameObject) {
                return traversal.GameObject;
            }
        }
        return null;
    }
    public UnityEngine.GameObject Instantiate(IGameEntity gameEntity, string mappingName = null, Cyrotor.Unity.Simulation.Advanced.InterpreterContext context = null) {
        if ((object)xmlMappingDatabase != null) {
            if ((object)gameEntity is IWorldEntityMappingOverride) {
                // A name or context passed by the caller wins; each is resolved from the override
                // only when missing, and a failed resolution returns null at once.
                if (mappingName == null) {
                    bool mappingNameResolved = ((object)gameEntity as IWorldEntityMappingOverride).TryResolve(out mappingName);
                    if (!mappingNameResolved) {
                        return null;
                    }
                }
                if ((object)context == null) {
                    bool contextResolved = ((object)gameEntity as IWorldEntityMappingOverride).TryResolve(out context);
                    if (!contextResolved) {
                        return null;
                    }
                }
            }
            // Stays null for entities that are not simulation object wrappers, so their traversal
            // runs without one.
            Cyrotor.Unity.Simulation.SimulationObject simulationObject = null;
            Cyrotor.Unity.Simulation.SimulationObjectWrapper simulationObjectWrapper = (object)gameEntity as Cyrotor.Unity.Simulation.SimulationObjectWrapper;
            if ((object)simulationObjectWrapper != null) {
                simulationObject = simulationObjectWrapper.SimulationObject;
                // A null or empty name falls back to the name of the wrapper's "Class" descriptor;
                // a wrapper without such a descriptor builds nothing.
                if (string.IsNullOrEmpty(mappingName)) {
                    Cyrotor.Unity.Simulation.SimulationDescriptor descriptor = simulationObjectWrapper.GetDescriptorFromType((Cyrotor.StaticString)"Class");
                    if ((object)descriptor == null) {
                        return null;
                    }
                    mappingName = (string)descriptor.Name;
                }
            }
            Cyrotor.Unity.View.Mapping.Xml.XmlMapping xmlMapping = null;
            if (xmlMappingDatabase.TryGetValue((Cyrotor.StaticString)mappingName, out xmlMapping)) {
                traversal.SimulationObject = simulationObject;
                traversal.Traverse(xmlMapping.Nodes, context);
                if ((UnityEngine.Object)null != (UnityEngine.Object)traversal.GameObject) {
                    return traversal.GameObject;
                }
            }
        }
        return null;
    }
}
