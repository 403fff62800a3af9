// Stand-in for UnityEngine.Keyframe: one key of an AnimationCurve (tangents are slopes per unit time).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }
}
