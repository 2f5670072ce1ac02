// Stand-in for Unity Standard Assets (Water): UnityStandardAssets.Water.WaterBase. Not Unity's code.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    /// <summary>
    /// Empty here, unlike the Standard Assets WaterBase, which carries the shared water material,
    /// quality and edge blend settings.
    /// </summary>
    public class WaterBase : MonoBehaviour { }
}
