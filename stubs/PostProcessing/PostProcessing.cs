// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing). Plain: keeps values, draws nothing. Not Unity's code.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour { }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1f;
    }
}
