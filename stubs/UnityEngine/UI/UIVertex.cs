// Stand-in for UnityEngine.UIVertex: one vertex of a UI mesh, as the vertex effects see it.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
    }
}
