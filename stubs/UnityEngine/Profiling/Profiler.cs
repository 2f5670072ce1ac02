// Stand-in for UnityEngine.Profiling (Unity engine). Plain: keeps settings, records nothing. Not Unity's code.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; } = "";
    }
}
