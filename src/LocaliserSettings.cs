/*
 * Holds the localisation settings asset: the default language, the extra languages offered when
 * localisation is enabled, and a flag for argument fetching. GetDefaultSettings loads one copy
 * from Resources on first use and keeps it in a static field. The language properties all read the
 * same serialized fields, so an asset with localisation disabled reports only its default
 * language.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class LocaliserSettings : ScriptableObject
{
	public const string c_assetPath = "Localisation/LocaliserSettings";
	public const string c_assetPathResources = "Resources/Localisation/LocaliserSettings";

	public SystemLanguage DefaultLanguage
	{
		get
		{
			return m_defaultLanguage;
		}
	}

	public SystemLanguage[] OtherSupportedLanguages
	{
		get
		{
			// With localisation disabled this returns an empty array, so callers see no extra
			// languages even if some are serialized.
			return EnableLocalisation ? m_supportedLanguages : new SystemLanguage[0];
		}
	}

	public bool EnableLocalisation
	{
		get
		{
			return m_enableLocalisation;
		}
	}

	/// <summary>
	/// Builds a new list on each call with the default language added last; with localisation
	/// disabled it holds only the default.
	/// </summary>
	public List<SystemLanguage> AllSupportedLanguages
	{
		get
		{
			List<SystemLanguage> languagesList = EnableLocalisation ? new List<SystemLanguage>(m_supportedLanguages) : new List<SystemLanguage>();
			languagesList.Add(m_defaultLanguage);
			return languagesList;
		}
	}

	public string PlatformSuffix
	{
		get
		{
			return GetPlatformSuffix(Application.platform);
		}
	}

	public bool EnableArgumentsFetch
	{
		get
		{
			return m_enableArgumentsFetch;
		}
	}

	/// <summary>
	/// Tries a region asset first, e.g. Region "EU" loads "Localisation/LocaliserSettings_EU". It
	/// then tries the plain asset, and finally creates a fresh instance with the field defaults.
	/// The first result is cached, so every later call returns that same object without loading.
	/// </summary>
	public static LocaliserSettings GetDefaultSettings()
	{
		if (m_loadedResource == null)
		{
			VersionCL version = VersionCL.GetDefaultResource();

			if (!string.IsNullOrEmpty(version.Region))
				m_loadedResource = Resources.Load(string.Format("{0}_{1}", c_assetPath, version.Region)) as LocaliserSettings;

			// If there is no region specific resource we just load the default
			if (m_loadedResource == null)
			{
				Debug.Log("Loading Default LocaliserSettings");
				m_loadedResource = Resources.Load(c_assetPath) as LocaliserSettings;
			}

			if (m_loadedResource == null)
			{
				m_loadedResource = ScriptableObject.CreateInstance<LocaliserSettings>();
			}
		}

		return m_loadedResource;
	}

	public bool IsLanguageSupported(SystemLanguage desiredLanguage)
	{
		// The default language counts as supported even when localisation is disabled.
		if (desiredLanguage == m_defaultLanguage)
			return true;

		return EnableLocalisation && Array.Exists<SystemLanguage>(m_supportedLanguages, delegate(SystemLanguage supportedLanguage) { return supportedLanguage == desiredLanguage; });
	}

	public string GetPlatformSuffix(RuntimePlatform platform)
	{
		switch (platform)
		{
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsWebPlayer:
			case RuntimePlatform.WindowsEditor:
			{
				return "Windows";
			}
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.OSXEditor:
			{
				return "OSX";
			}
			case RuntimePlatform.LinuxPlayer:
			{
				return "Linux";
			}
			case RuntimePlatform.PS3:
			{
				return "PS3";
			}
			case RuntimePlatform.PS4:
			{
				return "PS4";
			}
			case RuntimePlatform.XBOX360:
			{
				return "Xbox360";
			}
			case RuntimePlatform.XboxOne:
			{
				return "XboxOne";
			}
			case RuntimePlatform.IPhonePlayer:
			{
				return "iOS";
			}
			case RuntimePlatform.Android:
			{
				return "Android";
			}
			// Any platform not listed above maps to an empty suffix.
			default:
			{
				return string.Empty;
			}
		}
	}

	[SerializeField]
	private SystemLanguage m_defaultLanguage = SystemLanguage.English;

	[SerializeField]
	private SystemLanguage[] m_supportedLanguages;

	[SerializeField]
	private bool m_enableLocalisation = true;

	[SerializeField]
	private bool m_enableArgumentsFetch = false;

	private static LocaliserSettings m_loadedResource = null;
}
