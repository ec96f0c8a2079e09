using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Runtime;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Starts the application from the first scene's one object: makes the managers, runs their
    /// BindServices until all are done, then posts the first runtime state. The services registry
    /// starts empty with the bootloader and is emptied when it goes, once its managers have released.
    /// The managers are the concrete Manager classes of the framework and of the game's assembly (the
    /// one of the bootloader in use); where the game subclasses a framework manager, only the subclass
    /// is made. Each gets an engine object of its own that lives for the whole run.
    /// </summary>
    public class Bootloader : Behaviour
    {
        /// <summary>
        /// The game's out-of-game runtime state, the first one; named as the code names its own types.
        /// </summary>
        private const string FirstRuntimeStateTypeName = "RuntimeState_OutGame, Assembly-CSharp";

        private List<Manager> managers = new List<Manager>();

        protected override void Awake()
        {
            base.Awake();
            UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
            Services.Clear();
        }

        protected override IEnumerator Start()
        {
            yield return base.Start();
            Diagnostics.Diagnostics.Log("[Bootloader] Starting {0} {1}.", Application.Name, Application.Version);
            Databases.Load(UnityEngine.Application.dataPath);

            List<Manager> managers = this.managers = this.CreateManagers();
            List<Coroutine> coroutines = managers.Select(manager => new Coroutine(manager.BindServices(), (sender, e) => manager.SetLastError(ManagerError.Exception, e.Exception.ToString()))).ToList();
            for (int remaining = managers.Count; remaining > 0; )
            {
                for (int index = 0; index < coroutines.Count; index++)
                {
                    if (!coroutines[index].IsFinished)
                    {
                        coroutines[index].Run();
                        if (coroutines[index].IsFinished)
                        {
                            remaining--;
                            Diagnostics.Diagnostics.Log("[Bootloader] {0} is done binding its services ({1}).", managers[index].GetType().Name, managers[index].LastError);
                        }
                    }
                }

                yield return null;
            }

            IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
            runtimeService.Runtime.FiniteStateMachine.PostStateChange(Type.GetType(Bootloader.FirstRuntimeStateTypeName, true));
        }

        private void OnDestroy()
        {
            // The managers release (the game with them) while the services they read are still there.
            this.managers.ForEach(manager => UnityEngine.Object.DestroyImmediate(manager.gameObject));
            Services.Clear();
        }

        private void OnApplicationFocus(bool focus)
        {
            Application.HasFocus = focus;
        }

        private List<Manager> CreateManagers()
        {
            Assembly[] assemblies = new[] { typeof(Manager).Assembly, base.GetType().Assembly }.Distinct().ToArray();
            Type[] types = assemblies.SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(Manager)) && !type.IsAbstract)
                .ToArray();
            List<Manager> managers = new List<Manager>();
            foreach (Type type in types.Where(type => !types.Any(other => other.IsSubclassOf(type))).OrderBy(type => type.Name))
            {
                GameObject gameObject = new GameObject(type.Name);
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
                managers.Add((Manager)gameObject.AddComponent(type));
                Diagnostics.Diagnostics.Log("[Bootloader] Made the manager {0}.", type.FullName);
            }

            return managers;
        }
    }
}
