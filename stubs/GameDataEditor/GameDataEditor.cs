// Stand-in for Game Data Editor (an editor asset): src imports the namespace and uses none of its types.
namespace GameDataEditor
{
    internal class Placeholder { }
}
