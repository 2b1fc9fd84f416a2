// Stand-in for the Unity engine: Time (fixed 60 frames per second), written from the game's calls.
namespace UnityEngine
{
    /// <summary>
    /// Each Advance adds a fixed 1/60 second frame, unlike Unity, which measures real frame time.
    /// </summary>
    public static class Time
    {
        internal const float FrameLength = 1f / 60f;
        public static float timeScale = 1f;
        public static float deltaTime { get { return FrameLength * timeScale; } }
        public static float unscaledDeltaTime { get { return FrameLength; } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            timeSinceLevelLoad += deltaTime;
            frameCount++;
        }
        internal static void Reset()
        {
            time = 0f; unscaledTime = 0f; timeSinceLevelLoad = 0f; frameCount = 0; timeScale = 1f;
        }
    }
}
