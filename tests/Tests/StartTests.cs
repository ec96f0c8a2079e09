/*
 * Start-up checks for the engine: each test clears the shared engine state, adds a bootloader
 * component to a fresh GameObject, runs ten engine iterations and then reads the outcome from the
 * global Services registry. The first test checks the runtime state, the current view and the
 * camera service. The second checks that a manager that throws while binding its services still
 * lets the runtime reach its out-game state, with the manager's LastError recording the exception.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which matters here because
    /// EngineLoop and Services are static and shared.
    /// </summary>
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void BootloaderStartsTheRuntimeInTheOutGameView()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(10);

            Assert.IsType<RuntimeState_OutGame>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
            Assert.IsType<OutGameView>(Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView);
            Assert.IsType<global::CameraManager>(Services.GetService<ICameraService>());
            EngineLoop.Reset();
        }

        [Fact]
        public void AManagerThatFailsToBindDoesNotStopTheStart()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<TestBootloader>();
            EngineLoop.Run(10);

            Assert.IsType<RuntimeState_OutGame>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
            Assert.Equal(ManagerError.Exception, ((Manager)Object.FindObjectOfType(typeof(FailingManager))).LastError);
            EngineLoop.Reset();
        }

        /// <summary>
        /// Derives from the framework's Bootloader rather than the global Bootloader used by the
        /// first test.
        /// </summary>
        private class TestBootloader : Cyrotor.Unity.Framework.Bootloader
        {
        }

        private class FailingManager : Manager
        {
            public override IEnumerator BindServices()
            {
                yield return base.BindServices();
                // The throw comes after the base binding has run, so the failure is raised in the
                // middle of the binding coroutine.
                throw new InvalidOperationException("No service.");
            }
        }
    }
}
