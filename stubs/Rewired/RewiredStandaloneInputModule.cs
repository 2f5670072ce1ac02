// Stand-in for Rewired (Guavaman Enterprises): its Unity UI input module, a plain component here. Not Rewired's code.
using UnityEngine;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : MonoBehaviour { }
}
