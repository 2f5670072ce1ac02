// Stand-in for UnityEngine.Video (Unity engine). Plain: keeps state, plays nothing. Not Unity's code.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object { }

    public sealed class VideoPlayer : Behaviour
    {
        VideoClip m_Clip;

        // A clip is prepared as soon as it is given or played.
        public VideoClip clip { get { return m_Clip; } set { m_Clip = value; isPrepared = true; } }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public float targetCameraAlpha { get; set; } = 1f;
        public RenderTexture targetTexture { get; set; }

        public void Play() { isPlaying = isPrepared = true; }
        public void Stop() { isPlaying = false; }
    }
}
