/*
 * Provides two UI vertex effects for Text. BestFitOutline draws a four-way outline whose offset
 * shrinks in step with the font size picked by best-fit sizing. LetterSpacing moves each
 * character's quad sideways by a spacing scaled by font size, shifted according to the horizontal
 * alignment. Both rewrite the vertex list in place in ModifyVertices and return early when the
 * component is inactive.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityEngine.UI{
    /// <summary>
    /// Adds an outline to a graphic. - modifided to montior growing and shrinking text
    /// </summary>
    [AddComponentMenu("UI/Effects/BestFit Outline", 15)]
    public class BestFitOutline : Shadow
    {
        protected BestFitOutline() {}
        public override void ModifyVertices(List<UIVertex> verts)
        {
            if (!IsActive())
                return;

            Text txt = gameObject.GetComponent<Text>();


            float outlinePercentSize = 1; // 0-1 value to represent how far we are in a
            if(txt != null && txt.resizeTextForBestFit == true){
                // Example: best fit chose size 20 and the maximum is 41, so the scale is 20 / 40 =
                // 0.5 and an effect distance of (1, -1) becomes (0.5, -0.5). Without best fit the
                // scale stays 1.
                outlinePercentSize = (float)txt.cachedTextGenerator.fontSizeUsedForBestFit / (float)(txt.resizeTextMaxSize - 1);
            }


            int start = 0;
            int end = verts.Count;

            // Start and end move forward after each call, so each later pass works on the vertices
            // the previous call appended; the four passes offset in the four diagonal directions.
            ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x * outlinePercentSize, effectDistance.y * outlinePercentSize);

            start = end;
            end = verts.Count;

            ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x * outlinePercentSize, -effectDistance.y * outlinePercentSize);

            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -effectDistance.x * outlinePercentSize, effectDistance.y * outlinePercentSize);

            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -effectDistance.x * outlinePercentSize, -effectDistance.y * outlinePercentSize);

        }
    }

    [AddComponentMenu("UI/Effects/Letter Spacing", 14)]
    public class LetterSpacing : BaseVertexEffect
    {
        [SerializeField] private float m_spacing;

        protected LetterSpacing() {}

        public float spacing
        {
            get { return m_spacing; }
            set
            {
                // An unchanged value returns early; a real change marks the graphic's vertices
                // dirty so ModifyVertices runs again.
                if (m_spacing == value) return;
                m_spacing = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public override void ModifyVertices(List<UIVertex> verts)
        {
            if (!IsActive())
                return;

            Text text = GetComponent<Text>();
            if(text == null){
                Debug.LogWarning("LetterSpacing: Missing Text component");
                return;
            }

            // Lines are split only on '\n', and the character counter below assumes one quad per
            // character plus one per line break.
            string[] lines = text.text.Split(new char[]{'\n'});

            Vector3 offset_dir;

            // Example: spacing 10 at font size 30 gives 10 * 30 / 100 = 3 units between
            // characters.
            float spaceX = spacing * text.fontSize/100f;
            float alignmentFactor = 0;
            int c = 0; //index of vert

            // 0 keeps the line's left edge fixed, 0.5 keeps its centre fixed and 1 keeps its right
            // edge fixed.
            switch( text.alignment ){
                case (TextAnchor.UpperLeft):
                case (TextAnchor.MiddleLeft):
                case (TextAnchor.LowerLeft):
                    alignmentFactor = 0;
                    break;
                case (TextAnchor.UpperCenter):
                case (TextAnchor.MiddleCenter):
                case (TextAnchor.LowerCenter):
                    alignmentFactor = 0.5f;
                    break;
                case (TextAnchor.UpperRight):
                case (TextAnchor.MiddleRight):
                case (TextAnchor.LowerRight):
                    alignmentFactor = 1.0f;
                    break;
                default:
                    break;
            }


            for(int i = 0; i < lines.Length; ++i){
                string line = lines[i];

                // Example: a 5-character centred line with spaceX 3 gives totalSpace (5 - 1) * 3 *
                // 0.5 = 6.
                float totalSpace = (line.Length-1) * spaceX * alignmentFactor;
                for(int j = 0; j < line.Length; ++j){

                    // variables that captrue vert indexs
                    int x4 = c*4;
                    // Each character takes four consecutive vertices starting at c * 4.
                    int xUp = c*4 + 1;
                    int xRight = c*4 + 2;
                    int xDown = c*4 + 3;

                    // index out of bounds because the line wasn't rendered
                    if(xDown > verts.Count - 1){
                        // Returns instead of breaking, so no later line is adjusted once the
                        // vertices run out.
                        return;
                    }

                    UIVertex v1 = verts[x4];
                    UIVertex v2 = verts[xUp];
                    UIVertex v3 = verts[xRight];
                    UIVertex v4 = verts[xDown];

                    // Continuing the example, characters 0 to 4 move by -6, -3, 0, 3 and 6, so the
                    // centre character stays in place.
                    offset_dir = Vector3.right * ((spaceX*j) - totalSpace);
                    v1.position += offset_dir;
                    v2.position += offset_dir;
                    v3.position += offset_dir;
                    v4.position += offset_dir;

                    verts[x4] = v1;
                    verts[xUp] = v2;
                    verts[xRight] = v3;
                    verts[xDown] = v4;
                    c++;
                }
                // Steps past the quad that stands for the line break, keeping c aligned with the
                // next line's first character.
                c++;// bump index by one at the end of a line (chr(13) can take up a vert)
            }

        }

    }

}
