// Stand-in for UnityEngine.UI.Text, TextGenerator and TextAnchor: a UI label's settings; no text is laid out.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public sealed class TextGenerator
    {
        private readonly UI.Text m_text;

        /// <summary>
        /// Internal and bound to one Text here, unlike Unity, whose TextGenerator has public
        /// constructors and is filled through Populate.
        /// </summary>
        internal TextGenerator(UI.Text text)
        {
            m_text = text;
        }

        // Nothing is laid out here, so all text fits: best fit takes the largest size allowed.
        public int fontSizeUsedForBestFit
        {
            get { return m_text.resizeTextForBestFit ? m_text.resizeTextMaxSize : m_text.fontSize; }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        [SerializeField]
        private string m_text = string.Empty;
        [SerializeField]
        private int m_fontSize = 14;
        [SerializeField]
        private TextAnchor m_alignment;
        [SerializeField]
        private bool m_resizeTextForBestFit;
        [SerializeField]
        private int m_resizeTextMaxSize = 40;
        private TextGenerator m_generator;

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public int fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TextAnchor alignment
        {
            get { return m_alignment; }
            set { m_alignment = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_resizeTextForBestFit; }
            set { m_resizeTextForBestFit = value; }
        }

        public int resizeTextMaxSize
        {
            get { return m_resizeTextMaxSize; }
            set { m_resizeTextMaxSize = value; }
        }

        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_generator == null)
                {
                    m_generator = new TextGenerator(this);
                }
                return m_generator;
            }
        }
    }
}
