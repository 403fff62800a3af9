/*
 * Localised label that looks up its text ID through Localiser.Instance and writes the result into
 * a Unity UI Text on the same object. It refreshes when enabled, whenever the ID or arguments
 * change, and on each language-change event while enabled. m_format holds the first text ID seen,
 * so the parameter-formatting methods always start from that pattern.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILabelLocalised : MonoBehaviour
{
    [SerializeField]    protected string  m_textID;
    [SerializeField]	protected bool    m_useFormat = false;
    [SerializeField]	protected bool    m_forceUppercase = false;

    protected UnityEngine.UI.Text   m_unityLabel;

    protected string  m_format;
    protected object[] m_args;

    /// <summary>
    /// Setting the ID drops any stored arguments, so the new ID is looked up without them.
    /// </summary>
    public string TextID
    {
        set
        {
            m_textID = value;
            m_args = null;
            RefreshText();
        }

        get
        {
            return m_textID;
        }
    }

    public string Text
    { 
        set
        {
            if(m_unityLabel != null)
            {
                m_unityLabel.text = value;
            }
        }

        // With no Text component it returns the raw ID, not the localised string.
        get
        {
            if(m_unityLabel != null)
            {
                return m_unityLabel.text;
            }

            return TextID;
        }
    }

    public bool Enabled
    {
        set
        {
            enabled = value;
            if(m_unityLabel != null)
            {
                m_unityLabel.enabled = value;
            }
        }
    }

	public bool UseFormat
	{
		set{ m_useFormat = value; }
		get{ return m_useFormat; }
	}

    public void SetTextWithArgs(string textID, params object[] args)
    {
        m_textID = textID;
        m_args = args;
        RefreshText();
    }

    /// <summary>
    /// Example: with m_format "item_{0}", SetTextIDParametes(3) sets the ID to "item_3"; a later
    /// call with 4 formats the saved "item_{0}" again and gives "item_4".
    /// </summary>
    public void SetTextIDParametes(params object[] args)
    {
        if (string.IsNullOrEmpty(m_format))
            m_format = m_textID;

        m_textID = string.Format(m_format, args);
        RefreshText();
    }

    public void SetArgs(params object[] args)
    {
        m_args = args;
        RefreshText();
    }

    void Awake()
    {
        m_unityLabel = gameObject.GetComponent<UnityEngine.UI.Text>();
        // Saves the serialized ID as the format pattern before any call can overwrite m_textID.
        if (string.IsNullOrEmpty(m_format))
            m_format = m_textID;
    }

    void OnEnable()
    {
        RefreshText();
        Localiser.DidChangeLanguageEvent += OnLocaliserDidChangeLanguage;
    }

    void OnDisable()
    {
        // OnDestroy unsubscribes as well; removing a handler that is not attached has no effect on
        // a C# event.
        Localiser.DidChangeLanguageEvent -= OnLocaliserDidChangeLanguage;
    }

    void OnDestroy()
    {
        Localiser.DidChangeLanguageEvent -= OnLocaliserDidChangeLanguage;
    }

	public bool DoesStringExist(params object[] args)
	{
        if (string.IsNullOrEmpty(m_format))
            m_format = m_textID;

		string value = string.Format(m_format, args);
		string localisedValue = Localiser.Instance.GetString(value);
        // A key counts as missing when the localiser returns the key itself unchanged.
        return localisedValue != value;
	}

	public virtual void RefreshText()
	{
		// Arguments are passed to the localiser only when some are stored; otherwise the plain
		// lookup is used.
		string localisedText = m_args == null ? Localiser.Instance.GetString(m_textID) : Localiser.Instance.GetString(m_textID, m_args);

		if(m_forceUppercase)
		{
			localisedText = localisedText.ToUpper();
		}

		if (m_unityLabel != null)
        {
			m_unityLabel.text = localisedText;
        }
    }

    void OnLocaliserDidChangeLanguage()
    {
        RefreshText();
    }
}
