// Stand-in for UnityEngine.Bounds: an axis-aligned box given by its centre and half-size.
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
    }
}
