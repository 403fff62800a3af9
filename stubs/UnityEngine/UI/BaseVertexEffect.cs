// Stand-in for UnityEngine.UI.BaseVertexEffect: a component that changes the vertices of the Graphic beside it.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public abstract class BaseVertexEffect : MonoBehaviour
    {
        protected Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        public bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public abstract void ModifyVertices(List<UIVertex> verts);
    }
}
