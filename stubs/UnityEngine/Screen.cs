// Stand-in for the Unity engine (UnityEngine): the screen size, a full-HD display that SetResolution resizes.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static int w = 1920, h = 1080;
        static Screen() { EngineLoop.ResetHook += () => { w = 1920; h = 1080; fullScreen = true; }; }
        public static int width => w;
        public static int height => h;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        /// <summary>
        /// Takes effect at once, where Unity switches when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; fullScreen = fullscreen; }
    }
}
