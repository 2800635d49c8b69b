// Stand-in for SceneManager, Scene and AsyncOperation (UnityEngine): named scenes without contents; loading one unloads the scene's objects and raises sceneLoaded.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal LoadSceneMode mode;
        public bool allowSceneActivation { get; set; } = true;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        internal override bool KeepWaiting => !isDone;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        const string DefaultStartScene = "mainMenu";
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        static Scene active = new Scene(DefaultStartScene);

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Engine.FrameStarted += Tick; }

        public static Scene GetActiveScene() => active;

        // Stand-in only: names the scene the program starts in (the active scene until a load).
        public static void SetStartScene(string sceneName)
        {
            active = new Scene(sceneName);
        }

        // Loads at the next frame start, as the engine does at the end of the current frame.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            LoadSceneAsync(sceneName, mode).progress = 0.9f;

        /// <summary>
        /// Any name loads, with no contents; each frame start raises progress by 0.3 up to 0.9, and
        /// activation follows once allowed, while Unity fails for scenes that are not in the build.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation { sceneName = sceneName, mode = mode };
            pending.Add(op);
            return op;
        }

        static void Tick()
        {
            foreach (AsyncOperation op in pending.ToArray())
                if (op.progress < 0.9f) op.progress = Math.Min(0.9f, op.progress + 0.3f);
                else if (op.allowSceneActivation)
                {
                    pending.Remove(op);
                    Scene scene = new Scene(op.sceneName);
                    if (op.mode == LoadSceneMode.Single)
                    {
                        Engine.UnloadScene();
                        active = scene;
                    }
                    op.progress = 1f;
                    op.isDone = true;
                    sceneLoaded?.Invoke(scene, op.mode);
                }
        }

        static void ResetState()
        {
            pending.Clear();
            sceneLoaded = null;
            SetStartScene(DefaultStartScene);
        }
    }
}
