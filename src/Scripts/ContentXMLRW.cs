// Imported by LevelTransferer, MovableObjectGrid and MovableObjectWorld; none of its types are left in use.
namespace ContentXMLRW
{
}
