// Stand-in for Full Inspector (an editor asset): src imports the namespace and uses none of its types.
namespace FullInspector
{
    internal class Placeholder { }
}
