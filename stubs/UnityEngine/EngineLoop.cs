// Stands in for the engine's player loop, which the engine runs itself and the game never calls: the player (and
// the tests) call it to run frames. A frame advances Time by its fixed step, takes the keys held (Input), sends
// Start (once, before the first Update of a behaviour, in the frame after it was added), Update, resumes the
// coroutines, sends LateUpdate, resumes the coroutines waiting for the end of the frame, then runs the destroys that
// Destroy deferred.
// An exception thrown by a message or a coroutine is logged and the frame goes on, as in the engine.
namespace UnityEngine
{
    /// <summary>
    /// Runs frames of the engine.
    /// </summary>
    public static class EngineLoop
    {
        private static bool quitSent;

        /// <summary>
        /// Whether Application.Quit was called.
        /// </summary>
        public static bool IsQuitting { get; internal set; }

        /// <summary>
        /// Runs one frame; after the frame in which Application.Quit was called, sends OnApplicationQuit.
        /// </summary>
        public static void Update()
        {
            Time.Advance();
            Input.BeginFrame();
            foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToArray())
            {
                if (behaviour && behaviour.awoken && !behaviour.started && behaviour.isEnabled && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    EngineLoop.SendLogged(behaviour, "Start");
                }
            }

            EngineLoop.SendToStarted("Update");
            Coroutine.ResumeAll(false);
            EngineLoop.SendToStarted("LateUpdate");
            Coroutine.ResumeAll(true);
            Object.DestroyPending();
            if (EngineLoop.IsQuitting && !EngineLoop.quitSent)
            {
                EngineLoop.quitSent = true;
                foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToArray())
                {
                    behaviour.Send("OnApplicationQuit");
                }
            }
        }

        /// <summary>
        /// Runs frames until Application.Quit was called or maxFrames frames ran; answers the frames run.
        /// </summary>
        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (frames < maxFrames && !EngineLoop.IsQuitting)
            {
                EngineLoop.Update();
                frames++;
            }

            return frames;
        }

        /// <summary>
        /// Destroys every GameObject at once (with OnDisable and OnDestroy), drops the coroutines and the pending
        /// destroys, and resets Time, the quit flag, the mouse, the keys and the scenes' placeholders, for a new run.
        /// </summary>
        public static void Reset()
        {
            try
            {
                foreach (GameObject gameObject in GameObject.All.ToArray())
                {
                    try
                    {
                        Object.DestroyImmediate(gameObject);
                    }
                    catch (System.Exception exception)
                    {
                        Debug.LogError(exception);
                    }
                }
            }
            finally
            {
                GameObject.All.Clear();
                MonoBehaviour.Live.Clear();
                Coroutine.Running.Clear();
                Object.ClearPending();
                Time.Reset();
                Input.Reset();
                EngineLoop.IsQuitting = false;
                EngineLoop.quitSent = false;
                Resources.Placeholders = null;
            }
        }

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToArray())
            {
                if (behaviour && behaviour.started && behaviour.isEnabled && behaviour.gameObject.activeInHierarchy)
                {
                    EngineLoop.SendLogged(behaviour, message);
                }
            }
        }

        /// <summary>
        /// As the engine does, an exception that a message throws is logged and the frame goes on.
        /// </summary>
        private static void SendLogged(MonoBehaviour behaviour, string message)
        {
            try
            {
                behaviour.Send(message);
            }
            catch (System.Exception exception)
            {
                Debug.LogError(exception);
            }
        }
    }
}
