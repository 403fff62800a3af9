// Stand-in for UnityEngine.Canvas: the root component of a UI hierarchy; nothing is drawn here.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}
