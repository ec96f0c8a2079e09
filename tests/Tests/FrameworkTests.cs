/*
 * Tests three framework pieces: a state machine that applies a posted change on its next Update,
 * coroutines that run nested enumerators in place and hand exceptions to a handler, and a registry
 * loaded from an XML file. A fourth test checks that a component on a prefab that never awoke can
 * be collected without its finalizer running. Each test builds its own objects, and the state
 * machine and coroutines record their calls into lists that the tests assert on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class FrameworkTests
    {
        [Fact]
        public void PostedStateChangeIsAppliedOnTheNextUpdate()
        {
            List<string> calls = new List<string>();
            FiniteStateMachine machine = new FiniteStateMachine();
            machine.RegisterState(new RecordingState("S", calls));
            // Posting only queues the change, so no state is current until the next Update.
            machine.PostStateChange(typeof(RecordingState), 1);
            Assert.Null(machine.CurrentState);

            // The first Update applies the queued change and runs the new state in the same call,
            // which records "S Begin 1" then "S Run"; the second Update records only "S Run".
            machine.Update();
            machine.Update();
            // Changing to the same state type still ends the current instance and begins it again,
            // with End(false) because this is not an abort.
            machine.PostStateChange(typeof(RecordingState), 2);
            machine.Update();
            // Abort ends the state with End(true) and leaves no current state.
            machine.Abort();

            Assert.Equal(new[] { "S Begin 1", "S Run", "S Run", "S End False", "S Begin 2", "S Run", "S End True" }, calls);
            Assert.Null(machine.CurrentState);
        }

        [Fact]
        public void CoroutineRunsNestedEnumeratorsInPlaceAndHandsOnItsException()
        {
            List<int> steps = new List<int>();
            // StartCoroutine runs synchronously up to the first yield that is not an enumerator:
            // Outer adds 1, Inner runs in place and adds 2, and Inner's yield null stops there.
            Cyrotor.Coroutine coroutine = Cyrotor.Coroutine.StartCoroutine(Outer(steps));
            Assert.Equal(new[] { 1, 2 }, steps);
            // Resuming lets Inner add 3 and finish, and then Outer continues to add 4.
            coroutine.RunUntilIsFinished();
            Assert.Equal(new[] { 1, 2, 3, 4 }, steps);

            Exception handled = null;
            // With a handler, the exception goes to the handler and the coroutine ends as
            // finished.
            coroutine = Cyrotor.Coroutine.StartCoroutine(Throwing(), (sender, e) => handled = e.Exception);
            Assert.True(coroutine.IsFinished);
            Assert.IsType<InvalidOperationException>(handled);
            // Without a handler, StartCoroutine itself throws the exception.
            Assert.Throws<InvalidOperationException>(() => Cyrotor.Coroutine.StartCoroutine(Throwing()));
        }

        [Fact]
        public void RegistryReadsTheFileValuesByPathAndDefaultsTheOthers()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Registry><Settings><Audio><Volume>0.5</Volume><Muted>true</Muted></Audio></Settings></Registry>");
            // The file is read when the registry is built, so the values survive the file's
            // deletion on the next line.
            Registry registry = new Registry(path);
            File.Delete(path);

            Assert.Equal(0.5f, registry.GetValue<float>("Settings/Audio/Volume", 1f));
            Assert.True(registry.GetValue<bool>("Settings/Audio/Muted", false));
            // A path that is absent from the file returns the caller's default.
            Assert.Equal(7, registry.GetValue("Settings/Audio/Missing", 7));
            registry.SetValue("Settings/Audio/Missing", 3);
            Assert.Equal(3, registry.GetValue("Settings/Audio/Missing", 7));
        }

        /// <summary>
        /// A prefab's battle unit never awoke nor ignited: destroyed with the prefab, it gets no OnDestroy and its
        /// finalizer (which clears the state machine that Ignite makes) does not run, as for the engine's prefab asset;
        /// if it ran, the test host would end on its exception.
        /// </summary>
        [Fact]
        public void APrefabsComponentThatNeverAwokeIsNotFinalizedWhenDestroyed()
        {
            // Reset clears engine state left by earlier tests, which could otherwise hold a
            // reference to the unit.
            EngineLoop.Reset();
            WeakReference unit = FrameworkTests.DestroyBattleUnitPrefab();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(unit.IsAlive);
        }

        /// <summary>
        /// Without inlining, the component's locals die with this frame, so the caller's GC.Collect
        /// can reclaim it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference DestroyBattleUnitPrefab()
        {
            GameObject prefab = new GameObject("WorldBattleUnitPrefab");
            // The object is inactive before AddComponent, so the component is added without
            // awakening.
            prefab.SetActive(false);
            WeakReference unit = new WeakReference(prefab.AddComponent<WorldBattleUnit>());
            UnityEngine.Object.DestroyImmediate(prefab);
            return unit;
        }

        private static IEnumerator Outer(List<int> steps)
        {
            steps.Add(1);
            yield return Inner(steps);
            steps.Add(4);
        }

        private static IEnumerator Inner(List<int> steps)
        {
            steps.Add(2);
            yield return null;
            steps.Add(3);
        }

        private static IEnumerator Throwing()
        {
            // This is an iterator, so the throw happens on the first MoveNext inside
            // StartCoroutine, not when Throwing() is called.
            throw new InvalidOperationException();
            yield break;
        }

        private class RecordingState : FiniteState
        {
            private readonly string name;

            private readonly List<string> calls;

            public RecordingState(string name, List<string> calls)
            {
                this.name = name;
                this.calls = calls;
            }

            public override void Begin(params object[] parameters)
            {
                // Begin needs at least one parameter, because it reads parameters[0].
                this.calls.Add(this.name + " Begin " + parameters[0]);
            }

            public override void Run()
            {
                this.calls.Add(this.name + " Run");
            }

            public override void End(bool abort)
            {
                // The abort flag is written as "True" or "False".
                this.calls.Add(this.name + " End " + abort);
            }
        }
    }
}
