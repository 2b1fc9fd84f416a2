// Stand-in for the Unity engine: SceneManager (reloading the one scene through the host's builder) and AsyncOperation, written from the game's calls.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        AsyncOperation _chained;
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed;

        internal void Chain(AsyncOperation other)
        {
            if (other == this) return;
            if (_chained == null) _chained = other; else _chained.Chain(other);
        }
        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
            _chained?.Complete();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The game has one scene (index 0): loading it destroys the scene's objects at the end of the frame and
        // builds it again through EngineHost.SceneBuilder.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            EngineHost.RequestSceneLoad(op);
            return op;
        }

        // Unloading the only scene does nothing by itself; the operation finishes with the pending reload.
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            EngineHost.RequestSceneLoad(op);
            return op;
        }
    }
}
