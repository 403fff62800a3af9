// Stand-in for UnityEngine.UI.Shadow: a vertex effect that draws a coloured, offset copy of a Graphic under it.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Shadow : BaseVertexEffect
    {
        [SerializeField]
        private Color m_effectColor = new Color(0, 0, 0, 0.5f);
        [SerializeField]
        private Vector2 m_effectDistance = new Vector2(1, -1);

        public Color effectColor
        {
            get { return m_effectColor; }
            set { m_effectColor = value; }
        }

        public Vector2 effectDistance
        {
            get { return m_effectDistance; }
            set { m_effectDistance = value; }
        }

        public override void ModifyVertices(List<UIVertex> verts)
        {
            if (IsActive())
            {
                ApplyShadow(verts, m_effectColor, 0, verts.Count, m_effectDistance.x, m_effectDistance.y);
            }
        }

        // Each vertex in [start, end) becomes its shadow, moved by (x, y) and given the colour, and an
        // unchanged copy of it is appended; the list grows by end - start, and the copies, drawn last,
        // lie on top. So a next pass over the appended block shadows the original vertices again.
        protected void ApplyShadow(List<UIVertex> verts, Color color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                UIVertex vertex = verts[i];
                verts.Add(vertex);
                vertex.position.x += x;
                vertex.position.y += y;
                vertex.color = color;
                verts[i] = vertex;
            }
        }
    }
}
