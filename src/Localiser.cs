/*
 * Loads language string tables from Unity resources and looks up localised text for the current
 * language, formatting it with that language's culture. The static Instance is created and
 * initialised on first use and becomes the game locale. A separate platform locale can also be
 * created, and the Switch methods change which of the two Instance returns. Loaded tables are kept
 * newest first with their names remembered, so SetLanguage can clear them, reload the same tables
 * for the new language and then raise DidChangeLanguageEvent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Localiser can be used to localise a string based on the current language
/// </summary>
public sealed class Localiser
{
    /// <summary>
    /// A current language with no entry here makes CurrentCulture throw KeyNotFoundException, and
    /// with it every formatted GetString call.
    /// </summary>
    private static Dictionary<SystemLanguage, CultureInfo> m_languageToCultureMap = new Dictionary<SystemLanguage, CultureInfo>() {
        {SystemLanguage.English, new CultureInfo("en-GB")},
        {SystemLanguage.German,  new CultureInfo("de-DE")},
        {SystemLanguage.French,  new CultureInfo("fr-FR")},
        {SystemLanguage.Italian, new CultureInfo("it-IT")},
        {SystemLanguage.Spanish, new CultureInfo("es-ES")},
        {SystemLanguage.Turkish, new CultureInfo("tr-TR")},
        {SystemLanguage.Polish,  new CultureInfo("pl-PL")},
        {SystemLanguage.Russian, new CultureInfo("ru-RU")}
    };

    #region Singleton

        public enum LanguageISOName
        {
            eng = 0,
            ger,
            fre,
            ita,
            spa,
            tur,
            pol,
            rus
        };

        private static Localiser    m_instance      = null;
        private static Localiser    m_gameLocale    = null;
        private static Localiser    m_platformLocale= null;

        private SystemLanguage                    m_currentLanguage;
        public SystemLanguage CurrentLanguage
        {
            get { return m_instance.m_currentLanguage; }
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                return m_languageToCultureMap[m_currentLanguage];
            }
        }

        public static Localiser Instance
        {
            get
            {
                if(m_instance == null) 
                {
                    m_instance = new Localiser();
                    m_instance.Initialise();
                }

                if (m_gameLocale == null)
                {
                    m_gameLocale = m_instance;
                }

                return m_instance;
            }
        }

        public static Localiser GameLocale
        {
            get
            {
                return m_gameLocale;
            }
        }

        public static Localiser PlatformLocale
        {
            get
            {
                // This instance is created on first read and kept separate from the game locale,
                // so SwitchToPlatformLocaliser returns false until this property has been read
                // once.
                if (m_platformLocale == null)
                {
                    m_platformLocale = new Localiser();
                    m_platformLocale.Initialise();
                }

                return m_platformLocale;
            }
        }

        public static bool SwitchToGameLocaliser()
        {
	        if( m_gameLocale != null )
	        {
		        m_instance = m_gameLocale;
		        return true;
	        }
	        return false;
        }

        public static bool SwitchToPlatformLocaliser()
        {
	        if( m_platformLocale != null )
	        {
		        m_instance = m_platformLocale;
		        return true;
	        }
	        return false;
        }

    #endregion


    private LocaliserSettings			m_settings = LocaliserSettings.GetDefaultSettings();
    private List<LanguageStringTable>	m_stringTables;
    private List<string>				m_loadedTableNames;
    private string                      m_invalidString = "###";
    public bool                         DisplayInvalidHashes { get; set; }
    public bool                         DisplayStringIDs { get; set; }
    /// <summary>
    /// Static, so it is raised by whichever instance changes language.
    /// </summary>
    public static System.Action         DidChangeLanguageEvent;

	static string s_localisationTablePath = "Localisation/";

	public LocaliserSettings            Settings
	{
		get
		{
			return m_settings;
		}
	}

	public void Initialise()
	{
		m_stringTables		= new List<LanguageStringTable>();
		m_loadedTableNames	= new List<string>();

		m_settings = LocaliserSettings.GetDefaultSettings();
		m_currentLanguage = m_settings.DefaultLanguage;
	}
	
	/// <summary>
	/// Unsupported languages fall back to the default. Tables asked for are reloaded for the new
	/// language, and listeners run after the reload.
	/// </summary>
	public void SetLanguage(SystemLanguage language)
    {
	    if (language != m_currentLanguage)
	    {
            // The comparison above uses the requested value. Asking for an unsupported language
            // while already on the default therefore still clears, reloads and raises the event.
            m_currentLanguage = m_settings.IsLanguageSupported(language) ? language : m_settings.DefaultLanguage;

            // Copied because ClearStringtables empties m_loadedTableNames and each
            // LoadLanguageStringTable call adds to it again.
            List<string> tablesToReload = new List<string>(m_loadedTableNames);
            ClearStringtables();

		    for (int index = 0; index < tablesToReload.Count; index++)
		    {
			    string tableName = tablesToReload[index];
				// Stored names carry the language prefix. For "English_Menu", IndexOf gives 7 and
				// Substring(8) yields "Menu", which is then loaded under the new prefix.
				int tableNameIndex = tableName.IndexOf("_");
				string cleanTableName = tableName.Substring(tableNameIndex + 1);
			    LoadLanguageStringTable(cleanTableName);
		    }
            
            
		    if (DidChangeLanguageEvent != null)
		    {
			    DidChangeLanguageEvent();
            }
	    }

    }

	public void SetLanguage(string twoLetterLanguage)
	{
		// Matches the culture's two-letter ISO name exactly and case-sensitively, so "de" selects
		// German. Anything else, including null or "DE", selects the default language.
		if (m_languageToCultureMap.Count > 0 && !string.IsNullOrEmpty(twoLetterLanguage) && twoLetterLanguage.Length == 2)
		{
			foreach(KeyValuePair<SystemLanguage,CultureInfo> kvp in m_languageToCultureMap)
			{
				if (kvp.Value.TwoLetterISOLanguageName == twoLetterLanguage)
				{
					SetLanguage(kvp.Key);
					return;
                }
            }
        }

        SetLanguage(m_settings.DefaultLanguage);
	}

	public void LoadLanguageStringTable( string tableName )
	{
		string requiredLanguage = m_currentLanguage.ToString();
		// Language and table name combine, so "French" and "Menu" give "French_Menu". The resource
		// "Localisation/French_Menu_<suffix>" is tried before the plain
		// "Localisation/French_Menu".
		tableName = requiredLanguage + "_" + tableName;

		if (m_loadedTableNames.Contains(tableName))
		{
			// We've already loaded
			return;
		}
        
        TextAsset data = Resources.Load(System.IO.Path.Combine(s_localisationTablePath, tableName + "_" + m_settings.PlatformSuffix)) as TextAsset;
        if( data == null )
        {
			// Fallback
			data = Resources.Load(System.IO.Path.Combine(s_localisationTablePath, tableName)) as TextAsset;
		}

		if (data != null)
		{
			LanguageStringTable table = LanguageStringTable.LoadTable(data.text);
			// Inserting at the front makes the most recently loaded table searched first, so its
			// strings override the same IDs in earlier tables.
			m_stringTables.Insert(0, table);
		}
		// A missing table is recorded too, so a language change asks for it again.
		m_loadedTableNames.Add(tableName);
	}

	public void ClearStringtables()
	{
		m_stringTables.Clear();
		m_loadedTableNames.Clear();
	}

	public string GetString(string stringID)
	{
		if(DisplayStringIDs)
		{
			return stringID ?? string.Empty;
		}

		if (stringID != null)
		{ 
			// IDs match regardless of case through the table dictionaries. An empty text counts as
			// absent, and the search moves on to older tables.
			for(int i = 0; i < m_stringTables.Count; i++)
			{
				LanguageStringTable table = m_stringTables[i];
				string requestedString;
				if (table.GetTextStrings().TryGetValue(stringID, out requestedString))
				{
				    if(requestedString != string.Empty)
				    {
					    return requestedString;
				    }
                }
			}
		}

		// When no table has a non-empty text, the result is the marker if DisplayInvalidHashes is
		// set, otherwise the ID itself, which can be null.
		if(DisplayInvalidHashes)
		{
			return m_invalidString;
		}
		
		return stringID;
	}

	public string GetString(string stringID, params object[] args)
	{
		if (stringID != null)
		{
			string retVal = GetString(stringID);

			// An unfound ID or the marker is returned as it is, without formatting.
			if(retVal != m_invalidString && retVal != stringID)
			{
			    // String arguments are replaced by their localised text in a copy of the array, so
			    // the caller keeps its IDs for the next lookup.
			    if( m_settings.EnableArgumentsFetch )
			    {
				    args = (object[])args.Clone();
				    for( int index = 0; index < args.Length; index++ )
				    {
					    if( args[index] is string )
					    {
						    // A string argument with no text in any table comes back as itself, or
						    // as the marker when DisplayInvalidHashes is set.
						    args[index] = GetString((string)args[index]);
					    }
				    }
			    }

				// Culture rules apply to the arguments: a text "{0:0.0}" with 2.5 under German
				// gives "2,5".
				retVal = string.Format(CurrentCulture, retVal, args);
			}

			return retVal;
		}

		return stringID;
	}

	public bool HasKey(string key)
	{
		if (key != null)
		{
			for(int i = 0; i < m_stringTables.Count; i++ )
			{
				// Unlike GetString, an ID whose text is empty still counts as present.
				if( m_stringTables[i].GetTextStrings().ContainsKey( key ) )
				{
					return true;
				}
			}
		}

		return false;
	}
}
