/*
 * Loads the listed string tables into the Localiser whenever its object wakes. The first instance
 * also sets the language from the system language and drives the debug display of string IDs and
 * invalid hashes. While DisplayInvalidText is on, Update toggles the invalid-hash display every
 * m_flashFrequency seconds and refreshes every UILabelLocalised, so the text flashes.
 */
using System.Collections.Generic;
using UnityEngine;

public class StringTableLoader : MonoBehaviour
{
	[SerializeField]
	private List<string> m_stringTablesToLoad;

	[SerializeField]
	private float m_flashFrequency = 2.0f;

	private float m_lastFlashTime;


	// Members implementing the singleton pattern
	private static StringTableLoader m_instance = null;


	private bool m_displayInvalidText;
	public bool DisplayInvalidText
	{
		get
		{
			return m_displayInvalidText;
		}
		// Switching from on to off clears the hash display and refreshes the labels, so no label
		// stays in the flashed state. Awake's call with false does nothing, because the field
		// starts false.
		set
		{
			if ((value == false) && (m_displayInvalidText == true))
			{
				Localiser.Instance.DisplayInvalidHashes = false;

				m_lastFlashTime = Time.time;
				RefreshAllLoadedText();
			}

			m_displayInvalidText = value;
		}
	}

	public bool DisplayStringIDs
	{
		get;
		set;
	}

	private static void RefreshAllLoadedText()
	{
		foreach (UILabelLocalised localisedText in FindObjectsOfType(typeof(UILabelLocalised)))
		{
			localisedText.RefreshText();
		}
	}

	public void LoadTables(Localiser locale)
	{
		if (m_stringTablesToLoad == null)
			return;

		foreach (string stringTable in m_stringTablesToLoad)
		{
			locale.LoadLanguageStringTable(stringTable);
		}
	}

	private void Awake()
	{
		if (m_instance == null)
		{
			m_instance = this;
			Localiser.Instance.SetLanguage(Application.systemLanguage);
		}

		LoadTables(Localiser.Instance);

		m_lastFlashTime = 0.0f;
		DisplayInvalidText = false;
	}

	private void Update()
	{
		if (m_instance == this)
		{
			if (Localiser.Instance.DisplayStringIDs != DisplayStringIDs)
			{
				Localiser.Instance.DisplayStringIDs = DisplayStringIDs;
				RefreshAllLoadedText();
			}
			else if ((m_displayInvalidText) && ((Time.time - m_lastFlashTime) > m_flashFrequency))
			{
				Localiser.Instance.DisplayInvalidHashes = !(Localiser.Instance.DisplayInvalidHashes);
				m_lastFlashTime = Time.time;
				RefreshAllLoadedText();
			}
		}
	}
}
