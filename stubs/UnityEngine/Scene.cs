// Stand-in for the Unity engine: scene loading through the builders the host registers (Engine.RegisterScene).
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        bool done;
        public bool isDone { get { return done; } }
        /// <summary>0.9 until the scene is loaded, then 1.</summary>
        public float progress { get { return done ? 1f : 0.9f; } }
        internal void Finish() { done = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At once: drops every object not kept by DontDestroyOnLoad, runs the builder, then Awake and OnEnable.</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.LoadNow(sceneBuildIndex); }

        /// <summary>Loads at the start of the next frame.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation { sceneIndex = sceneBuildIndex };
            Engine.RequestLoad(op);
            return op;
        }
    }
}
