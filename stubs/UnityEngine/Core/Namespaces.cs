// Stand-in for UnityEngine (Unity engine): namespaces the game only imports.
namespace UnityEngine.AI
{
    internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Audio
{
    internal static class NamespacePlaceholder { }
}
