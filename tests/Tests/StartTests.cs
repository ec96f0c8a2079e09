using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;
using Xunit;

namespace Tests
{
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
    }
}
